/*
 * Gives each test a temporary folder that holds the database file as XML and receives the log. It
 * also provides helpers to build rows, build parameters that point at that folder, and read a
 * table back. Rows reloads the file on each call, so it sees whatever the code under test last
 * saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SysaVan;
using Xunit;

// The database stand-in and the logger are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SysaVan.Tests
{
    /// <summary>
    /// A database file of the stand-in, in a folder of its own that is also the log folder.
    /// </summary>
    sealed class TestDatabase : IDisposable
    {
        /// <summary>
        /// Each instance gets a new, uniquely named folder under the temp directory, created before
        /// the constructor body runs.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("sysavan").FullName;

        public TestDatabase(params object[] rows)
        {
            // The rows become children of a DM2 root; XElement flattens an IEnumerable argument,
            // so IndexItems can be passed as one argument.
            new XElement("DM2", rows).Save(FilePath);
        }

        public string FilePath
        {
            get { return Path.Combine(Folder, "dm2.xml"); }
        }

        public static XElement Row(string table, params object[] columns)
        {
            // Columns come as name, value pairs: at each odd index the entry before it is the
            // element name, and even indexes yield null, which XElement skips. For example
            // ("ClientId", 5, "ClientName", "restorehost") gives ClientId 5 and ClientName
            // restorehost.
            return new XElement(table, columns.Select((value, i) => i % 2 == 1 ? new XElement((string)columns[i - 1], value) : null));
        }

        public static XElement IndexItem(string contentId, string fileName, string content, int commCell = 2, long jobId = 101)
        {
            return Row("SearchIndex", "ContentId", contentId, "FileName", fileName, "Content", content, "FilePath", "/shares/" + fileName,
                "CommCellNo", commCell, "JobId", jobId, "AppType", 42);
        }

        public static IEnumerable<XElement> IndexItems(int count, string content)
        {
            // Produces count rows with ids bulk-0 to bulk-(count-1), all with the same content,
            // CommCellNo 2 and JobId 101.
            return Enumerable.Range(0, count).Select(i => IndexItem("bulk-" + i, "file" + i + ".txt", content));
        }

        public CVSearchAndDBParams Params()
        {
            CVSearchAndDBParams searchParams = new CVSearchAndDBParams();
            searchParams.DM2ConnectionString = FilePath;
            searchParams.Focus = Folder;
            searchParams.ApplicationName = "SysaVanTest";
            return searchParams;
        }

        public IEnumerable<XElement> Rows(string table)
        {
            return XDocument.Load(FilePath).Root.Elements(table);
        }

        public void Dispose()
        {
            // Deletes the folder recursively, together with the database file and the log.
            Directory.Delete(Folder, true);
        }
    }
}
