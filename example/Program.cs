// A caller's typical use of SysaVan: search the content index and print the hit count, then put
// the hits into a review set, tag them and put them on legal hold.
using System;
using SysaVan;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <database.xml> <keyword>");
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
        return searched && operated ? 0 : 1;
    }
}
