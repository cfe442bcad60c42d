// A caller's typical use of SysaVan: search the content index and print the hit count, then put
// the hits into a review set, tag them and put them on legal hold; given a folder of result pages,
// restore their items to the file server.
using System;
using System.IO;
using SysaVan;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <database.xml> <keyword> [result-pages-folder]");
            return 2;
        }
        CVSearchAndDBParams searchParams = new CVSearchAndDBParams();
        searchParams.DM2ConnectionString = args[0];
        searchParams.Keywords = args[1];

        int hits;
        bool searched = new CVSearch(searchParams).doSearch(out hits);
        Console.WriteLine("Search for [{0}]: {1}, {2} hits", args[1], searched ? "done" : "failed", hits);

        searchParams.UserGUID = "example-user";
        searchParams.ResultSetName = "Example review set";
        searchParams.TagListAdd.Add("example-tag");
        searchParams.DoLegalHold = true;
        searchParams.CreateNewLH = true;
        searchParams.LegalHoldName = "Example hold";
        bool operated = new CVWebServerSearchAPI(searchParams).doOperations();
        Console.WriteLine("Review set [{0}], tag and legal hold [{1}]: {2}", searchParams.ResultSetName, searchParams.LegalHoldName, operated);
        if (args.Length < 3)
        {
            return searched && operated ? 0 : 1;
        }

        searchParams.ResultXMLFolder = args[2];
        searchParams.RestoreFolder = Path.Combine(Path.GetTempPath(), "sysavan-restore");
        searchParams.Host = "fileserver01";
        ResultsReader reader = new ResultsReader(searchParams);
        RestoreManager restoreManager = new RestoreManager(searchParams);
        reader.RegisterForResultPageNotification(restoreManager.ResultPageUpdateHandler);
        bool walked = reader.WalkResults();
        Console.WriteLine("Restore of the pages in [{0}] under [{1}]: {2}", args[2], searchParams.RestoreFolder, walked && restoreManager.OverallRestoreJobStatus);
        return searched && operated && walked && restoreManager.OverallRestoreJobStatus ? 0 : 1;
    }
}
