/*
 * Tests CVWebServerSearchAPI against a database file. It covers a compliance run that searches,
 * fills a named review set, tags the hits and puts them on legal hold. It also covers paging
 * through a web search, reference copies and picking eligible job ids. Tests build their
 * parameters through ComplianceRun and read back Containers and ResultSetItems rows; a container
 * is found by name and type, and its items link to it by ContainerGuid.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SysaVan.Tests
{
    /// <summary>
    /// CVWebServerSearchAPI's paging, compliance run, reference copy and eligible jobs.
    /// </summary>
    public class WebSearchTests
    {
        const string User = "user-1";

        /// <summary>
        /// doc-1 and doc-2 hold "contract" and sit on commcell 2 with jobs 101 and 102; doc-3 is on
        /// commcell 3 with job 103.
        /// </summary>
        static TestDatabase Database()
        {
            return new TestDatabase(
                TestDatabase.IndexItem("doc-1", "supplier-contract.docx", "signed in March", 2, 101),
                TestDatabase.IndexItem("doc-2", "minutes.txt", "The board approved the CONTRACT renewal.", 2, 102),
                TestDatabase.IndexItem("doc-3", "lunch.txt", "Soup of the day", 3, 103));
        }

        /// <summary>
        /// Turns on every step of a run: a search for the keyword, a review set "Review" owned by
        /// user-1, two tags to add, and a new legal hold "Hold".
        /// </summary>
        static CVSearchAndDBParams ComplianceRun(TestDatabase db, string keyword)
        {
            CVSearchAndDBParams searchParams = db.Params();
            searchParams.UserGUID = User;
            searchParams.JobID = 7;
            searchParams.Keywords = keyword;
            searchParams.ResultSetName = "Review";
            searchParams.TagListAdd = new ArrayList { "tag-a", "tag-b" };
            searchParams.DoLegalHold = true;
            searchParams.CreateNewLH = true;
            searchParams.LegalHoldName = "Hold";
            return searchParams;
        }

        static XElement Container(TestDatabase db, string name, string type)
        {
            // SingleOrDefault returns null when no such container exists, which the failed-hold
            // test relies on, and throws if the same name and type occur twice.
            return db.Rows("Containers").SingleOrDefault(c => (string)c.Element("ContainerName") == name && (string)c.Element("ContainerType") == type);
        }

        static IEnumerable<XElement> Items(TestDatabase db, XElement container)
        {
            return db.Rows("ResultSetItems").Where(i => (string)i.Element("ContainerGuid") == (string)container.Element("ContainerGuid"));
        }

        static string[] ContentIds(TestDatabase db, XElement container)
        {
            // Sorted so that assertions do not depend on the order in which rows were written.
            return Items(db, container).Select(i => (string)i.Element("ContentId")).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void ComplianceRunPutsTheHitsIntoTheReviewSetTagsThemAndHoldsThemOnceOnARerun()
        {
            using (TestDatabase db = Database())
            {
                CVSearchAndDBParams searchParams = ComplianceRun(db, "contract");
                Assert.True(new CVWebServerSearchAPI(searchParams).doOperations());

                XElement reviewSet = Container(db, "Review", "RESULT_SET");
                Assert.Equal(User, (string)reviewSet.Element("UserGuid"));
                Assert.Equal(new[] { "doc-1", "doc-2" }, ContentIds(db, reviewSet));
                // Tags are stored as one string joined by semicolons, in the order of TagListAdd.
                Assert.All(Items(db, reviewSet), i => Assert.Equal("tag-a;tag-b", (string)i.Element("Tags")));
                Assert.Equal(new[] { "doc-1", "doc-2" }, ContentIds(db, Container(db, "Hold", "LEGAL_HOLD")));

                // Reruns with the same parameters plus a tag to delete. tag-a is both added and
                // deleted in this run, and the test expects deletion to win, leaving "tag-b". The
                // review set and the hold must keep the same two items without duplicates.
                searchParams.TagListDelete = new ArrayList { "tag-a" };
                Assert.True(new CVWebServerSearchAPI(searchParams).doOperations());

                reviewSet = Container(db, "Review", "RESULT_SET");
                Assert.Equal(new[] { "doc-1", "doc-2" }, ContentIds(db, reviewSet));
                Assert.All(Items(db, reviewSet), i => Assert.Equal("tag-b", (string)i.Element("Tags")));
                Assert.Equal(new[] { "doc-1", "doc-2" }, ContentIds(db, Container(db, "Hold", "LEGAL_HOLD")));
            }
        }

        [Fact]
        public void ASearchWithoutHitsAddsNothing()
        {
            using (TestDatabase db = Database())
            {
                // A search without hits makes doOperations return false, and the test expects no
                // container or item rows, so no empty review set or hold is made.
                Assert.False(new CVWebServerSearchAPI(ComplianceRun(db, "invoice")).doOperations());
                Assert.Empty(db.Rows("Containers"));
                Assert.Empty(db.Rows("ResultSetItems"));
            }
        }

        [Fact]
        public void ARetentionTimeInThePastFailsTheLegalHold()
        {
            using (TestDatabase db = Database())
            {
                CVSearchAndDBParams searchParams = ComplianceRun(db, "contract");
                // With this retention time doOperations returns false, and no LEGAL_HOLD container
                // named Hold exists afterwards.
                searchParams.LHretentionTime = 1000000000;
                Assert.False(new CVWebServerSearchAPI(searchParams).doOperations());
                Assert.Null(Container(db, "Hold", "LEGAL_HOLD"));
            }
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("connector=archive", true)]
        public void OnlyAnErmConnectorTurnsOnTheErmStep(string connector, bool ermRuns)
        {
            using (TestDatabase db = Database())
            {
                CVSearchAndDBParams searchParams = ComplianceRun(db, "contract");
                // Legal hold is turned off so that the outcome depends only on the ERM connector
                // value.
                searchParams.DoLegalHold = false;
                searchParams.ERMConnectorInformation = connector;
                Assert.True(new CVWebServerSearchAPI(searchParams).doOperations());
                string log = File.ReadAllText(Path.Combine(db.Folder, "SysaVanTest.log"));
                // The log line marks the ERM step: it is absent for a null or empty connector and
                // present for "connector=archive".
                Assert.Equal(ermRuns, log.Contains("ERM option has been selected for this job"));
            }
        }

        [Fact]
        public void WebSearchPagesUntilTheLastPage()
        {
            using (TestDatabase db = new TestDatabase(TestDatabase.IndexItems(1001, "contract")))
            {
                CVSearchAndDBParams searchParams = ComplianceRun(db, "contract");
                CVWebServerSearchAPI api = new CVWebServerSearchAPI(searchParams);

                // One PerformSearch stores all 1001 hits in the review set, and the total reports
                // 1001. The first CheckForLastPage is still false; ContinueSearching then returns
                // true, after which the last page is reached and ContinueSearching returns false.
                Assert.True(api.PerformSearch());
                Assert.Equal(1001, api.getTotalResultsFromSearch());
                Assert.Equal(1001, Items(db, Container(db, "Review", "RESULT_SET")).Count());
                Assert.False(api.CheckForLastPage());
                Assert.True(api.ContinueSearching());
                Assert.True(api.CheckForLastPage());
                Assert.False(api.ContinueSearching());
            }
        }

        [Fact]
        public void ReferenceCopyMakesTheHoldAndPutsTheHitsIntoIt()
        {
            using (TestDatabase db = Database())
            {
                // A reference copy alone, without doOperations, creates the Hold container with
                // IsReferenceCopy "1" and puts the two hits into it.
                Assert.True(new CVWebServerSearchAPI(ComplianceRun(db, "contract")).SubmitItemsForReferenceCopy());
                XElement hold = Container(db, "Hold", "LEGAL_HOLD");
                Assert.Equal("1", (string)hold.Element("IsReferenceCopy"));
                Assert.Equal(new[] { "doc-1", "doc-2" }, ContentIds(db, hold));
            }
        }

        [Fact]
        public void EligibleJobsAreTheMapsJobsThatTheIndexHoldsOnTheCommcell()
        {
            using (TestDatabase db = Database())
            {
                // The map's keys are job ids: 101 is in the index on commcell 2, 103 only on
                // commcell 3, and 104 in no row, so only 101 is expected.
                Dictionary<long, long> jobIdMap = new Dictionary<long, long> { { 101, 1 }, { 103, 2 }, { 104, 3 } };
                Assert.Equal(new List<long> { 101 }, new CVWebServerSearchAPI(db.Params()).GetElligbleJobIds(jobIdMap, 1, 2));
            }
        }
    }
}
