/*
 * Tests that result pages, written as XML files in a folder, are read by ResultsReader and handed
 * one by one to RestoreManager through a registered handler, which turns them into one scheduled
 * restore job. Pages builds the parameters and writes the page files, and Walk connects the reader
 * to the manager before walking. The assertions read the ScheduledJobs and ScheduledJobItems rows
 * back from the database file. The Clients row maps the host "restorehost" to client id 5, which
 * the job request must carry as both source and destination.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SysaVan.Tests
{
    /// <summary>
    /// Result pages read by ResultsReader and restored by RestoreManager.
    /// </summary>
    public class RestoreTests
    {
        /// <summary>
        /// A file hit with AppType 42, AFileId 11 and AFileOffset 4096; its FilePath, not its
        /// FileName, is expected as the restore item's FileName.
        /// </summary>
        static XElement FileItem(string name)
        {
            return new XElement("ResultItem", new XAttribute("FileName", name), new XAttribute("FilePath", "/shares/" + name),
                new XAttribute("CommCellNo", 2), new XAttribute("AppType", 42), new XAttribute("AFileId", 11), new XAttribute("AFileOffset", 4096));
        }

        /// <summary>
        /// A mail hit with AppType 53 and no FilePath; its restore item is expected to use FileName
        /// "Offer.msg" and to take ExchLinkName from the EMail Links attribute.
        /// </summary>
        static XElement MailItem()
        {
            return new XElement("ResultItem", new XAttribute("FileName", "Offer.msg"), new XAttribute("CommCellNo", 2), new XAttribute("AppType", 53),
                new XElement("AppTypeSpecific", new XElement("EMail", new XAttribute("Subject", "Offer"), new XAttribute("Links", "mailbox/inbox/offer"))));
        }

        /// <summary>
        /// Writes the pages and returns the restore parameters.
        /// </summary>
        static CVSearchAndDBParams Pages(TestDatabase db, params string[] pages)
        {
            CVSearchAndDBParams restoreParams = db.Params();
            restoreParams.UserGUID = "user-1";
            restoreParams.Host = "restorehost";
            // FullName gives absolute paths, which the destination check later compares against.
            restoreParams.ResultXMLFolder = Directory.CreateDirectory(Path.Combine(db.Folder, "pages")).FullName;
            restoreParams.RestoreFolder = Directory.CreateDirectory(Path.Combine(db.Folder, "restore")).FullName;
            for (int i = 0; i < pages.Length; i++)
            {
                // Files are named page0.xml, page1.xml and so on, one per argument, so a bad page
                // can sit beside good ones.
                File.WriteAllText(Path.Combine(restoreParams.ResultXMLFolder, "page" + i + ".xml"), pages[i]);
            }
            return restoreParams;
        }

        static string Page(params XElement[] items)
        {
            // A page is a ResultSet with one ResultItems element holding the given items, which
            // may be none.
            return new XElement("ResultSet", new XElement("ResultItems", items)).ToString();
        }

        static RestoreManager Walk(CVSearchAndDBParams restoreParams, bool walked)
        {
            ResultsReader reader = new ResultsReader(restoreParams);
            RestoreManager restoreManager = new RestoreManager(restoreParams);
            // The handler is registered before WalkResults so that each page read reaches the
            // manager.
            reader.RegisterForResultPageNotification(restoreManager.ResultPageUpdateHandler);
            // walked is what WalkResults must return; in these tests it is false only for a result
            // folder that does not exist.
            Assert.Equal(walked, reader.WalkResults());
            return restoreManager;
        }

        static TestDatabase Database()
        {
            return new TestDatabase(TestDatabase.Row("Clients", "ClientId", 5, "ClientName", "restorehost"));
        }

        [Fact]
        public void EveryItemOfThePagesGoesIntoOneRestoreJobToTheHostAndANewFolder()
        {
            using (TestDatabase db = Database())
            {
                // Two pages with four items in all: three files and one mail.
                CVSearchAndDBParams restoreParams = Pages(db, Page(FileItem("a.txt"), FileItem("b.txt")), Page(MailItem(), FileItem("c.txt")));
                Assert.True(Walk(restoreParams, true).OverallRestoreJobStatus);

                XElement job = db.Rows("ScheduledJobs").Single();
                // The Request column holds the job request as an XML string, so it is parsed
                // before its attributes are read.
                XElement request = XElement.Parse((string)job.Element("Request"));
                string destination = (string)request.Attribute("destPath");
                // The destination is a subfolder directly inside RestoreFolder, and the test
                // expects it to exist after the walk.
                Assert.Equal(restoreParams.RestoreFolder, Path.GetDirectoryName(destination));
                Assert.True(Directory.Exists(destination));
                Assert.Equal("5", (string)request.Attribute("srcClientId"));
                Assert.Equal("5", (string)request.Attribute("destClientId"));

                // Items are matched to the job by JobId and flattened to "FileName|ExchLinkName";
                // a missing ExchLinkName casts to null and leaves nothing after the bar, and
                // sorting makes page order irrelevant.
                string[] items = db.Rows("ScheduledJobItems").Where(i => (string)i.Element("JobId") == (string)job.Element("JobId"))
                    .Select(i => (string)i.Element("FileName") + "|" + (string)i.Element("ExchLinkName")).OrderBy(i => i).ToArray();
                Assert.Equal(new[] { "/shares/a.txt|", "/shares/b.txt|", "/shares/c.txt|", "Offer.msg|mailbox/inbox/offer" }, items);
            }
        }

        [Fact]
        public void WithoutARestoreFolderNothingIsRestored()
        {
            using (TestDatabase db = Database())
            {
                CVSearchAndDBParams restoreParams = Pages(db, Page(FileItem("a.txt")));
                // With an empty RestoreFolder the walk still returns true, but
                // OverallRestoreJobStatus is false and no ScheduledJobs row is written.
                restoreParams.RestoreFolder = "";
                Assert.False(Walk(restoreParams, true).OverallRestoreJobStatus);
                Assert.Empty(db.Rows("ScheduledJobs"));
            }
        }

        [Fact]
        public void APageThatDoesNotParseIsSkippedAndTheOtherPagesAreRestored()
        {
            using (TestDatabase db = Database())
            {
                // The second page is unclosed XML; the walk still returns true and only a.txt from
                // the first page becomes a restore item.
                Assert.True(Walk(Pages(db, Page(FileItem("a.txt")), "<ResultSet><ResultItems>"), true).OverallRestoreJobStatus);
                Assert.Equal("/shares/a.txt", (string)db.Rows("ScheduledJobItems").Single().Element("FileName"));
            }
        }

        [Fact]
        public void AMissingResultFolderIsNotWalked()
        {
            using (TestDatabase db = Database())
            {
                CVSearchAndDBParams restoreParams = db.Params();
                // The folder is never created, so WalkResults is expected to return false.
                restoreParams.ResultXMLFolder = Path.Combine(db.Folder, "missing");
                Walk(restoreParams, false);
            }
        }
    }
}
