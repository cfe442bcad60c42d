/*
 * Tests CVSearch.doSearch against the index rows of a database file, giving the same keyword
 * through each of four parameter fields. Search sets one of Keywords, XMLString, XMLInputFile or
 * RawFQLInputFile and returns doSearch's result, with the hit count in the out parameter.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace SysaVan.Tests
{
    /// <summary>
    /// CVSearch.doSearch, for each way of giving the query.
    /// </summary>
    public class SearchTests
    {
        /// <summary>
        /// "contract" is in doc-1's file name and, upper-cased, in doc-2's content, so two hits are
        /// expected; doc-3 has neither.
        /// </summary>
        static object[] Index()
        {
            return new object[]
            {
                TestDatabase.IndexItem("doc-1", "supplier-contract.docx", "signed in March"),
                TestDatabase.IndexItem("doc-2", "minutes.txt", "The board approved the CONTRACT renewal."),
                TestDatabase.IndexItem("doc-3", "lunch.txt", "Soup of the day")
            };
        }

        /// <summary>
        /// The request carries paging twice, in CommonFields and in searchProcessingInfo, both
        /// starting at offset 0 with a page size of 1000.
        /// </summary>
        static string SearchRequestXml(string keyword)
        {
            return new XElement("SearchRequest",
                new XElement("CommonFields", new XAttribute("StartOffset", 0), new XAttribute("PageSize", 1000)),
                new XElement("searchReq90",
                    new XElement("advSearchGrp", new XElement("cvSearchKeyword", new XAttribute("keyword", keyword))),
                    new XElement("searchProcessingInfo", new XAttribute("resultOffset", 0), new XAttribute("pageSize", 1000)))).ToString();
        }

        static bool Search(TestDatabase db, string form, string query, out int hits)
        {
            CVSearchAndDBParams searchParams = db.Params();
            // The XML and raw FQL forms write the same file in the database folder, which is
            // rewritten on each call.
            string file = Path.Combine(db.Folder, "query.txt");
            switch (form)
            {
                case "Keywords": searchParams.Keywords = query; break;
                case "XMLString": searchParams.XMLString = SearchRequestXml(query); break;
                case "XMLInputFile": File.WriteAllText(file, SearchRequestXml(query)); searchParams.XMLInputFile = file; break;
                // The raw FQL file holds the query as one line; an empty query leaves only a
                // newline in it.
                case "RawFQLInputFile": File.WriteAllText(file, query + "\n"); searchParams.RawFQLInputFile = file; break;
            }
            // A form name not in the switch leaves every query field unset.
            return new CVSearch(searchParams).doSearch(out hits);
        }

        [Theory]
        [InlineData("Keywords")]
        [InlineData("XMLString")]
        [InlineData("XMLInputFile")]
        [InlineData("RawFQLInputFile")]
        public void EachQueryFormCountsTheItemsWhoseNameOrContentHoldsTheKeyword(string form)
        {
            using (TestDatabase db = new TestDatabase(Index()))
            {
                int hits;
                Assert.True(Search(db, form, "contract", out hits));
                Assert.Equal(2, hits);
            }
        }

        [Fact]
        public void AKeywordThatNothingHoldsFindsNothing()
        {
            using (TestDatabase db = new TestDatabase(Index()))
            {
                int hits;
                Assert.True(Search(db, "Keywords", "invoice", out hits));
                Assert.Equal(0, hits);
            }
        }

        [Fact]
        public void AMissingXmlFileOrAnEmptyRawFqlFileFailsTheSearch()
        {
            using (TestDatabase db = new TestDatabase(Index()))
            {
                CVSearchAndDBParams searchParams = db.Params();
                searchParams.XMLInputFile = Path.Combine(db.Folder, "missing.xml");
                int hits;
                // The XML file was never written, so doSearch returns false and hits is 0.
                Assert.False(new CVSearch(searchParams).doSearch(out hits));
                Assert.Equal(0, hits);

                Assert.False(Search(db, "RawFQLInputFile", "", out hits));
                Assert.Equal(0, hits);
            }
        }

        [Fact]
        public void MoreHitsThanOnePageAreCountedAndThePagingEnds()
        {
            // 1001 matching rows are one more than the page size of 1000, so the count of 1001
            // requires a second page, and doSearch must return after it.
            using (TestDatabase db = new TestDatabase(TestDatabase.IndexItems(1001, "contract")))
            {
                int hits;
                Assert.True(Search(db, "XMLString", "contract", out hits));
                Assert.Equal(1001, hits);
            }
        }
    }
}
