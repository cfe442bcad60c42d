/*
 * Tests a bulk job that is built from a compliance director XML. The job searches the index, files
 * the hits into the named review set and reports its state. Each test builds a fresh database
 * folder and waits for the job's log to show a connected cache share. It then calls doOperation
 * and checks State, the hit counts and the rows written. The log file in that folder is how the
 * tests learn that construction has finished connecting and that a quit was noticed, so the order
 * Params, Job, doOperation matters.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace SysaVan.Tests
{
    /// <summary>
    /// CVBulkOperationJob runs a compliance director.
    /// </summary>
    public class BulkJobTests
    {
        /// <summary>
        /// "contract" matches doc-1 by its file name and doc-2 by its content in a different case,
        /// and matches nothing in doc-3, so a correct search yields two hits.
        /// </summary>
        static TestDatabase Database()
        {
            return new TestDatabase(
                TestDatabase.IndexItem("doc-1", "supplier-contract.docx", "signed in March"),
                TestDatabase.IndexItem("doc-2", "minutes.txt", "The board approved the CONTRACT renewal."),
                TestDatabase.IndexItem("doc-3", "lunch.txt", "Soup of the day"));
        }

        /// <summary>
        /// Builds a director whose reviewSetName is "Bulk review" and whose only search keyword is
        /// the argument; the tests pass an empty keyword to make the search fail.
        /// </summary>
        static string Director(string keyword)
        {
            return new XElement("ComplianceDirector", new XAttribute("reviewSetName", "Bulk review"),
                new XElement("searchRequest", new XElement("advSearchGrp", new XElement("cvSearchKeyword", new XAttribute("keyword", keyword))))).ToString();
        }

        static string Log(TestDatabase db)
        {
            // The file name follows the ApplicationName and Focus folder that TestDatabase.Params
            // sets.
            string log = Path.Combine(db.Folder, "SysaVanTest.log");
            // Before the job writes anything the file may not exist, so an empty string keeps the
            // polling loop going instead of throwing.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        static CVSearchAndDBParams Params(TestDatabase db, string directorXml)
        {
            // JobID, staging path and director are set on top of the connection, focus folder and
            // application name that come from TestDatabase.Params.
            CVSearchAndDBParams jobParams = db.Params();
            jobParams.JobID = 9;
            // The staging folder is the database folder, so the cache share the job opens is the
            // folder that Dispose deletes.
            jobParams.DM2StagingPath = db.Folder;
            jobParams.CompDirectorObject = directorXml;
            return jobParams;
        }

        /// <summary>
        /// A job on the director, once its connection to the cache share (the staging folder) is
        /// logged.
        /// </summary>
        static CVBulkOperationJob Job(TestDatabase db, CVSearchAndDBParams jobParams)
        {
            CVBulkOperationJob job = new CVBulkOperationJob(jobParams);
            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 20 ms for up to 10 seconds; the Assert below turns a timeout into a test
            // failure rather than letting doOperation run before the connection line appears.
            while (!Log(db).Contains("Open status: [Connected]") && waited.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.Contains("Open status: [Connected]", Log(db));
            return job;
        }

        [Fact]
        public void TheHitsGoIntoTheReviewSetAndARerunReportsThemAsAlreadyThere()
        {
            using (TestDatabase db = Database())
            {
                CVBulkOperationJob job = Job(db, Params(db, Director("contract")));
                // First run: both hits are new to the review set, so the state is SUCCESS.
                Assert.True(job.doOperation());
                Assert.Equal(OperationState.SUCCESS, job.State);
                Assert.Equal(2, job.GetSearchHits());
                Assert.True(job.ShouldMarkStatusAsJob());
                // Finds the container named by the director's reviewSetName; Single fails if the
                // run created none or several.
                string reviewSet = (string)db.Rows("Containers").Single(c => (string)c.Element("ContainerName") == "Bulk review").Element("ContainerGuid");
                Assert.Equal(new[] { "doc-1", "doc-2" }, db.Rows("ResultSetItems").Where(i => (string)i.Element("ContainerGuid") == reviewSet)
                    .Select(i => (string)i.Element("ContentId")).OrderBy(id => id).ToArray());

                // A second job on the same director finds both hits already in the review set, so
                // the test expects PARTIAL_SUCCESS and still two ResultSetItems rows in total, not
                // four.
                job = Job(db, Params(db, Director("contract")));
                Assert.True(job.doOperation());
                Assert.Equal(OperationState.PARTIAL_SUCCESS, job.State);
                Assert.Equal(2, db.Rows("ResultSetItems").Count());
            }
        }

        [Fact]
        public void AFailedSearchFailsTheJobAndADirectorThatDoesNotDecodeKeepsTheState()
        {
            using (TestDatabase db = Database())
            {
                // An empty keyword makes the search fail, so doOperation returns false, State is
                // FAILED and ShouldMarkStatusAsJob is false.
                CVSearchAndDBParams jobParams = Params(db, Director(""));
                CVBulkOperationJob job = Job(db, jobParams);
                Assert.False(job.doOperation());
                Assert.Equal(OperationState.FAILED, job.State);
                Assert.False(job.ShouldMarkStatusAsJob());

                // The same job runs again after its parameters object is given unclosed XML;
                // doOperation returns false and State stays FAILED.
                jobParams.CompDirectorObject = "<ComplianceDirector";
                Assert.False(job.doOperation());
                Assert.Equal(OperationState.FAILED, job.State);
            }
        }

        [Fact]
        public void AQuitBeforeAnyRunIsOnlyNotedAndAQuitAfterARunStopsTheNextWithRetry()
        {
            using (TestDatabase db = Database())
            {
                CVBulkOperationJob job = Job(db, Params(db, Director("contract")));
                // A quit before any run only sets isQuitflagenabled, and the following doOperation
                // still succeeds.
                job.OperationOnQuitFlagSet();
                Assert.True(job.isQuitflagenabled);
                Assert.True(job.doOperation());

                // A second quit after a completed run makes the next doOperation return false with
                // RETRY_PREFERRED and writes a "QUIT FLAG SET" log line.
                job.OperationOnQuitFlagSet();
                Assert.False(job.doOperation());
                Assert.Equal(OperationState.RETRY_PREFERRED, job.State);
                Assert.Contains("QUIT FLAG SET", Log(db));
            }
        }
    }
}
