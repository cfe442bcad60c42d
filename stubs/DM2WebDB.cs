// Stand-in for the DM2 database and its access layer (DM2WebDB): one in-memory DataSet with
// typed tables made in code. dmConf.SetDBInfo names an XML file that holds the rows: it is read
// then, if it exists, and written back after each change. The scheduler is not rebuilt:
// dmSchedule only records the restore jobs that it is handed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using DM2ContentIndexingDataContract;
using DM2WebLib.Result_XML_Classes;
using XmlManagedMsg;

namespace DM2WebDB
{
    internal static class Database
    {
        internal const string ItemTable = "ResultSetItems";
        internal const string ContainerTable = "Containers";
        internal const string IndexTable = "SearchIndex";

        /// <summary>
        /// Columns that are not text; the same name has the same type in every table.
        /// </summary>
        private static readonly Dictionary<string, Type> ColumnTypes = new Dictionary<string, Type>
        {
            { "CommCellNo", typeof(int) }, { "ClientId", typeof(int) }, { "JobId", typeof(long) },
            { "AppType", typeof(int) }, { "AppId", typeof(int) }, { "AFileId", typeof(long) },
            { "AFileOffset", typeof(long) }, { "AFileLength", typeof(long) }, { "SizeInKB", typeof(double) },
            { "ModifiedTime", typeof(DateTime) }, { "RestoreStatus", typeof(int) }, { "AddedByJob", typeof(int) },
            { "Attribute", typeof(int) }, { "BackupSetId", typeof(int) }, { "StoragePolicy", typeof(int) },
            { "RetentionPeriod", typeof(int) }, { "IsReferenceCopy", typeof(int) }, { "Status", typeof(int) }
        };

        internal static readonly DataSet Data = Create();
        private static string s_path;

        private static DataSet Create()
        {
            DataSet data = new DataSet("DM2");
            AddTable(data, ItemTable, Enum.GetNames(typeof(dmResultSet.Columns)));
            AddTable(data, ContainerTable, Enum.GetNames(typeof(dmLegalHold.Columns)));
            AddTable(data, "Tags", Enum.GetNames(typeof(dmTagging.Columns)));
            AddTable(data, "Settings", "Name", "Value");
            AddTable(data, "Clients", "ClientId", "ClientName");
            AddTable(data, "ScheduledJobs", "JobId", "UserGuid", "Request");
            AddTable(data, "ScheduledJobItems", "JobId", "CommCellNo", "AppType", "AppId", "AFileId", "AFileOffset", "FileName", "ExchLinkName", "Status");
            AddTable(data, "Events", "EventType", "ContainerGuid", "Operation");
            AddTable(data, IndexTable, "ContentId", "FileName", "Content", "FilePath", "CommCellNo", "ClientId", "JobId", "AppType", "AFileId", "AFileOffset", "AFileLength", "SizeInKB", "ModifiedTime");
            return data;
        }

        private static void AddTable(DataSet data, string name, params string[] columns)
        {
            DataTable table = data.Tables.Add(name);
            foreach (string column in columns)
            {
                Type type;
                if (!ColumnTypes.TryGetValue(column, out type))
                {
                    type = typeof(string);
                }
                table.Columns.Add(column, type).DefaultValue = type == typeof(string) ? "" : Activator.CreateInstance(type);
            }
        }

        internal static void Load(string path)
        {
            Data.Clear();
            s_path = path;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                Data.ReadXml(path, XmlReadMode.IgnoreSchema);
                foreach (DataTable table in Data.Tables)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        foreach (DataColumn column in table.Columns)
                        {
                            if (row.IsNull(column))
                            {
                                row[column] = column.DefaultValue;
                            }
                        }
                    }
                }
            }
        }

        internal static void Save()
        {
            if (!string.IsNullOrEmpty(s_path))
            {
                Data.WriteXml(s_path);
            }
        }

        internal static DataRow[] Rows(string table, Func<DataRow, bool> where)
        {
            return Data.Tables[table].Rows.Cast<DataRow>().Where(where).ToArray();
        }

        /// <summary>
        /// The rows that match, as a table of their own.
        /// </summary>
        internal static DataTable Select(string table, Func<DataRow, bool> where)
        {
            DataTable result = Data.Tables[table].Clone();
            foreach (DataRow row in Rows(table, where))
            {
                result.ImportRow(row);
            }
            return result;
        }

        /// <summary>
        /// Adds a row from values in column order; a null value is stored as empty text.
        /// </summary>
        internal static DataRow AddRow(string table, params object[] values)
        {
            return Data.Tables[table].Rows.Add(values.Select(v => v ?? "").ToArray());
        }

        internal static string Setting(string name)
        {
            DataRow row = Rows("Settings", r => r["Name"].ToString() == name).FirstOrDefault();
            return row == null ? null : row["Value"].ToString();
        }

        internal static DataRow FindContainer(string name, DM2EntityType type)
        {
            return Rows(ContainerTable, r => r["ContainerName"].ToString() == name && r["ContainerType"].ToString() == type.ToString()).FirstOrDefault();
        }

        internal static DataRow AddContainer(string name, DM2EntityType type, string userGuid, string description)
        {
            return AddRow(ContainerTable, Guid.NewGuid().ToString(), name, type.ToString(), userGuid, Data.Tables[ContainerTable].Rows.Count + 1, description);
        }

        internal static Container ToContainer(DataRow row)
        {
            if (row == null)
            {
                return null;
            }
            Container container = new Container();
            container.containerGuid = row["ContainerGuid"].ToString();
            container.containerName = row["ContainerName"].ToString();
            container.containerType = (DM2EntityType)Enum.Parse(typeof(DM2EntityType), row["ContainerType"].ToString());
            container.description = row["Description"].ToString();
            return container;
        }

        internal static DataRow[] ItemsOf(string containerGuid)
        {
            return Rows(ItemTable, r => r["ContainerGuid"].ToString() == containerGuid);
        }

        internal static ResultItem ReadItem(DataRow itemRow)
        {
            return ReadItem(itemRow["ResultItem"].ToString());
        }

        internal static ResultItem ReadItem(string itemXml)
        {
            ResultItem item = new ResultItem();
            item.ParseXML(itemXml);
            return item;
        }

        /// <summary>
        /// Adds to the container the items it does not hold yet (by content id) and returns the
        /// ones it held already.
        /// </summary>
        internal static List<ResultItem> AddItems(string containerGuid, IEnumerable<ResultItem> items, int jobId)
        {
            DataTable table = Data.Tables[ItemTable];
            HashSet<string> held = new HashSet<string>(ItemsOf(containerGuid).Select(r => r["ContentId"].ToString()));
            List<ResultItem> alreadyHeld = new List<ResultItem>();
            foreach (ResultItem item in items)
            {
                if (!held.Add(item.ContentId))
                {
                    alreadyHeld.Add(item);
                    continue;
                }
                item.ResultItemID = Guid.NewGuid().ToString();
                DataRow row = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    PropertyInfo property = ItemProperty(column);
                    if (property != null)
                    {
                        row[column] = property.GetValue(item) ?? "";
                    }
                }
                row["ResultItem"] = item.BuildXML();
                row["ContainerGuid"] = containerGuid;
                row["AddedByJob"] = jobId;
                table.Rows.Add(row);
            }
            Save();
            return alreadyHeld;
        }

        /// <summary>
        /// The result item of an index row: its columns fill the properties of the same name.
        /// </summary>
        internal static ResultItem ToResultItem(DataRow indexRow)
        {
            ResultItem item = new ResultItem();
            foreach (DataColumn column in indexRow.Table.Columns)
            {
                PropertyInfo property = ItemProperty(column);
                if (property != null)
                {
                    property.SetValue(item, indexRow[column]);
                }
            }
            return item;
        }

        private static PropertyInfo ItemProperty(DataColumn column)
        {
            return typeof(ResultItem).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }
    }

    /// <summary>
    /// The one search that every stand-in runs: the index rows whose file name or content holds
    /// the keyword, in any case.
    /// </summary>
    internal static class IndexSearch
    {
        /// <summary>
        /// null when the request holds no keyword.
        /// </summary>
        internal static List<DataRow> Find(CVSearchReq request)
        {
            string keyword = request == null || request.advSearchGrp == null || request.advSearchGrp.cvSearchKeyword == null
                ? null : request.advSearchGrp.cvSearchKeyword.keyword;
            if (string.IsNullOrWhiteSpace(keyword))
            {
                return null;
            }
            keyword = keyword.Trim();
            return Database.Rows(Database.IndexTable, r => Holds(r, "FileName", keyword) || Holds(r, "Content", keyword)).ToList();
        }

        /// <summary>
        /// The hits of an encoded CVSearchReq; null when it does not decode or holds no keyword.
        /// </summary>
        internal static List<DataRow> Find(string requestXml)
        {
            CVSearchReq request = new CVSearchReq();
            return XMLDecoder.ReadXml(requestXml, request) == null ? null : Find(request);
        }

        internal static IEnumerable<ResultItem> ToResultItems(List<DataRow> hits)
        {
            return hits.Select(Database.ToResultItem);
        }

        private static bool Holds(DataRow row, string column, string keyword)
        {
            return row[column].ToString().IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public class dmResultSet
    {
        public enum Columns
        {
            ResultItemID, CommCellNo, AFileId, AFileOffset, AFileLength, AppType, SizeInKB, ModifiedTime, JobId,
            ResultItem, FilePath, ContentId, ClientId, Tags, ContainerGuid, RestoreStatus, AddedByJob, Attribute
        }

        public enum ERestoreStatus
        {
            eNotRestored = 0,
            eRestored = 1,
            ePartiallyRestored = 2
        }
    }

    [Flags]
    public enum EDMResultSetAttribute
    {
        DIFF_ITEM_INSERTED = 0x100
    }

    public class dmRestoreBinItem
    {
        public DataTable SelectNonRestoredItemsByContainerId(string containerId, bool withItemXml)
        {
            return Database.Select(Database.ItemTable, r => r["ContainerGuid"].ToString() == containerId
                && (int)r["RestoreStatus"] != (int)dmResultSet.ERestoreStatus.eRestored);
        }
    }

    public class dmSetting
    {
        public object GetSetting(string name)
        {
            return Database.Setting(name);
        }
    }

    public class dmClient
    {
        /// <summary>
        /// Finds the client by name when one is given, else by id, and fills in the other value.
        /// </summary>
        public bool GetClient(ref string clientName, ref int clientId)
        {
            string name = clientName;
            int id = clientId;
            DataRow row = Database.Rows("Clients", r => string.IsNullOrEmpty(name) ? (int)r["ClientId"] == id : r["ClientName"].ToString() == name).FirstOrDefault();
            if (row != null)
            {
                clientName = row["ClientName"].ToString();
                clientId = (int)row["ClientId"];
            }
            return row != null;
        }
    }

    public class dmComplianceDirector
    {
        /// <summary>
        /// Marks the items that earlier runs put into the result set with the operations of this
        /// run; false when there is no such result set.
        /// </summary>
        public bool UpdateItemStatusForCompDirectorPolicy(int reviewSetOption, string userGuid, string containerGuid, int operation, int jobId)
        {
            foreach (DataRow row in Database.ItemsOf(containerGuid).Where(r => (int)r["AddedByJob"] != jobId))
            {
                row["Attribute"] = (int)row["Attribute"] | operation;
            }
            Database.Save();
            return Database.Rows(Database.ContainerTable, r => r["ContainerGuid"].ToString() == containerGuid).Length > 0;
        }
    }

    public class dmLegalHold
    {
        public enum Columns
        {
            ContainerGuid, ContainerName, ContainerType, UserGuid, BackupSetId, Description, StoragePolicy, RetentionPeriod, IsReferenceCopy
        }

        public enum DM2CompliancePolicy_Flags
        {
            DM2_CSlegalHold = 1
        }

        public bool Exists(string legalHoldName)
        {
            return Database.FindContainer(legalHoldName, DM2EntityType.LEGAL_HOLD) != null;
        }

        public DataTable Select(string legalHoldName, string userGuid)
        {
            return Database.Select(Database.ContainerTable, r => r["ContainerType"].ToString() == DM2EntityType.LEGAL_HOLD.ToString()
                && (legalHoldName == null || r["ContainerName"].ToString() == legalHoldName));
        }

        public bool Insert(string name, string description, DateTime retentionTime, int storagePolicy, int destClientId, string userGuid,
            string emailIds, DM2CompliancePolicy_Flags flags, ref string compPolicyID, ref int backupSetID)
        {
            DataRow row = Database.AddContainer(name, DM2EntityType.LEGAL_HOLD, userGuid, description);
            row["StoragePolicy"] = storagePolicy;
            row["RetentionPeriod"] = retentionTime == DateTime.MinValue ? 0 : (int)new DateTimeOffset(retentionTime).ToUnixTimeSeconds();
            Database.Save();
            compPolicyID = row["ContainerGuid"].ToString();
            backupSetID = (int)row["BackupSetId"];
            return true;
        }
    }

    public class LegalHoldBackupItem
    {
        internal readonly string CompliancePolicyId;
        internal readonly string ResultItemXml;

        public LegalHoldBackupItem(int jobId, int operation, int commCellNo, string compliancePolicyId, string containerGuid, string resultItemId,
            string resultItemXml, string tagIds, string legalHoldName, string clientName, string appTypeDescription, string itemName,
            string recipientsTo, string containerInfo, string comments, string ownerName, string recipients, string folderPath)
        {
            JobId = jobId;
            CompliancePolicyId = compliancePolicyId;
            ResultItemXml = resultItemXml;
        }

        public int JobId { get; set; }
    }

    public class LegalHoldItemsToBackup
    {
        internal readonly List<LegalHoldBackupItem> Items = new List<LegalHoldBackupItem>();

        public void AddItemToBackup(LegalHoldBackupItem item)
        {
            Items.Add(item);
        }

        public int BackupItemCount
        {
            get { return Items.Count; }
        }

        public LegalHoldBackupItem this[int index]
        {
            get { return Items[index]; }
        }
    }

    public class dmLegalHoldItemsToBackup
    {
        public bool BulkInsertLegalHoldItemsToBackup(LegalHoldItemsToBackup items, string stagingPath)
        {
            foreach (IGrouping<Tuple<string, int>, LegalHoldBackupItem> hold in items.Items.GroupBy(i => Tuple.Create(i.CompliancePolicyId, i.JobId)))
            {
                Database.AddItems(hold.Key.Item1, hold.Select(i => Database.ReadItem(i.ResultItemXml)), hold.Key.Item2);
            }
            return true;
        }
    }

    public enum EDMEnabledDisabledTag
    {
        Disabled = 0,
        Enabled = 1
    }

    /// <summary>
    /// Tags of the result set items: the tag ids are kept, ';' separated, in each item's Tags
    /// column.
    /// </summary>
    public class dmTagging
    {
        public enum Columns
        {
            TagId, TagName, UserGuid, Status
        }

        public bool AddTagsOnAllItems(string containerGuid, string userGuid, ArrayList tags, bool allItems, int itemId, bool isResultSet, int jobId)
        {
            return ChangeTags(containerGuid, itemTags => itemTags.UnionWith(tags.Cast<object>().Select(t => t.ToString())));
        }

        public bool RemoveTagsOnAllItems(string containerGuid, string userGuid, ArrayList tags, bool allItems, int itemId, bool isResultSet, int jobId)
        {
            return ChangeTags(containerGuid, itemTags => itemTags.ExceptWith(tags.Cast<object>().Select(t => t.ToString())));
        }

        /// <summary>
        /// The tag's rows; a status of -1 takes either status.
        /// </summary>
        public DataTable getTagInfo(string tagId, int userId, EDMEnabledDisabledTag status)
        {
            return Database.Select("Tags", r => r["TagId"].ToString() == tagId && ((int)status == -1 || (int)r["Status"] == (int)status));
        }

        /// <summary>
        /// false when the container holds no items.
        /// </summary>
        private static bool ChangeTags(string containerGuid, Action<SortedSet<string>> change)
        {
            DataRow[] items = Database.ItemsOf(containerGuid);
            foreach (DataRow row in items)
            {
                SortedSet<string> itemTags = new SortedSet<string>(row["Tags"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                change(itemTags);
                row["Tags"] = string.Join(";", itemTags);
            }
            Database.Save();
            return items.Length > 0;
        }
    }

    public class PowerRstSearchItem
    {
        public int commCellNo;
        public int appType;
        public int appId;
        public int afileId;
        public long afileOffset;
        public string fileName;
        public string exchLinkName;
        public int status;

        public PowerRstSearchItem(int jobId, int sequence, int commCellNo, int appType, int appId, int afileId, long afileOffset, string fileName, string exchLinkName)
        {
            this.commCellNo = commCellNo;
            this.appType = appType;
            this.appId = appId;
            this.afileId = afileId;
            this.afileOffset = afileOffset;
            this.fileName = fileName;
            this.exchLinkName = exchLinkName;
        }
    }

    public class InsertPowerRstSearchPathReq
    {
        internal readonly List<PowerRstSearchItem> Items = new List<PowerRstSearchItem>();

        public void AddRestoreItem(PowerRstSearchItem item)
        {
            Items.Add(item);
        }

        public int RestoreItemCount
        {
            get { return Items.Count; }
        }
    }

    public class StartPowerRstSearchReq
    {
        public int extendedOpts;
        public string destPath;
        public int appType;
        public int backupSetId;
        public uint srcClientId;
        public uint destClientId;
        public string netUserName;
        public string netUserPswd;
        public string userName;
    }

    public static class dmSchedConst
    {
        public const int pwSearchToFSEmail = 4;
    }

    public static class dmAppConsts
    {
        public const int Attach = 7;
    }

    public class dmSchedule
    {
        /// <summary>
        /// Records a restore job with its items and request and hands back its new job id; a
        /// job without items is refused.
        /// </summary>
        public bool SubmitRestoreToScheduler(string userGuid, InsertPowerRstSearchPathReq restoreItems, StartPowerRstSearchReq request,
            ref int jobId, ref int retCode, bool isPowerRestore)
        {
            if (restoreItems == null || restoreItems.RestoreItemCount == 0)
            {
                retCode = -1;
                return false;
            }
            DataRow[] jobs = Database.Rows("ScheduledJobs", r => true);
            jobId = jobs.Length == 0 ? 1 : (int)jobs.Max(r => (long)r["JobId"]) + 1;
            Database.AddRow("ScheduledJobs", (long)jobId, userGuid, XMLEncoder.encode(request));
            foreach (PowerRstSearchItem item in restoreItems.Items)
            {
                Database.AddRow("ScheduledJobItems", (long)jobId, item.commCellNo, item.appType, item.appId, (long)item.afileId, item.afileOffset,
                    item.fileName, item.exchLinkName, item.status);
            }
            Database.Save();
            retCode = 0;
            return true;
        }
    }
}
