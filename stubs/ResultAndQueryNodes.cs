// Stand-in for the result and query XML node classes of DM2WebLib: result pages (ResultSet) with
// their items, and the search query nodes (DM2Search) that a request XML may carry.
using System;
using XmlManagedMsg;

namespace DM2WebLib.Result_XML_Classes
{
    public class ResultSet : IdmResultSetBase
    {
    }

    public class ResultItems : IdmResultSetBase
    {
    }

    public class ResultItem : IdmResultSetBase
    {
        public string ResultItemID { get; set; }
        public string ContentId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FolderPath { get; set; }
        public int CommCellNo { get; set; }
        public int ClientId { get; set; }
        public long JobId { get; set; }
        public int AppType { get; set; }
        public int AppId { get; set; }
        public long AFileId { get; set; }
        public long AFileOffset { get; set; }
        public long AFileLength { get; set; }
        public double SizeinKB { get; set; }
        public DateTime ModifiedTime { get; set; }
        public int Attribute { get; set; }
        public string DynTeaser { get; set; }
        public string Comments { get; set; }
    }

    public class Tags : IdmResultSetBase
    {
    }

    public class Tag : IdmResultSetBase
    {
        public string TagID { get; set; }
        public string UserID { get; set; }
    }

    public class AppTypeSpecific : IdmResultSetBase
    {
    }

    public class EMail : IdmResultSetBase
    {
        public string Subject { get; set; }
        public string From { get; set; }
        public string Links { get; set; }
    }

    public class ProccessingInformation : IdmResultSetBase
    {
        public ulong TotalHits { get; set; }
    }
}

namespace DM2WebLib.Query_XML_Classes
{
    /// <summary>
    /// A search query: keeps the query nodes of the XML that it knows, such as CommonFields.
    /// </summary>
    public class DM2Search : IdmQueryBase
    {
        public bool ParseXML(string xml)
        {
            System.Xml.Linq.XElement root = XmlMapper.Parse(xml);
            if (root != null)
            {
                XmlMapper.ReadNode<IdmQueryBase>(root, this, n => n.NodeCollection);
            }
            return root != null;
        }
    }

    public class CommonFields : IdmQueryBase
    {
        public string QueryId { get; set; }
        public string KeyWords { get; set; }
        public bool IsRawQuery { get; set; }
        public FastRequestSource QuerySource { get; set; }
        public SearchDataResidingOn SearchDataOn { get; set; }
        public ulong StartOffset { get; set; }
        public ulong PageSize { get; set; }
        public ulong MinumumFileSize { get; set; }
        public ulong MaximumFileSize { get; set; }
        public QueryType Query_Type { get; set; }
        public bool SearchHintIsRequired { get; set; }
        public ulong Options { get; set; }
    }

    public class SearchAppTypes : IdmQueryBase
    {
        public bool EMail { get; set; }
        public bool FileSystem { get; set; }
        public bool FileArchived { get; set; }
        public bool FilesBackedUp { get; set; }
        public bool SPArchived { get; set; }
        public bool SPBackedUp { get; set; }
        public bool ExEMailArchived { get; set; }
        public bool ExEMailBackedup { get; set; }
        public bool ExEMailJournaled { get; set; }
        public bool LotusNotes { get; set; }
    }

    public class AppTypeAdvanced : IdmQueryBase
    {
    }

    public class EMailsAdvanced : IdmQueryBase
    {
    }

    public class FilesAdvanced : IdmQueryBase
    {
    }
}
