// Stand-in for the business services that SysaVan calls (com.pelvevel.biz: containers, legal
// holds, restore into review sets, search, bulk jobs) and for pelvevel.utils (job logging and
// the cache share), working on the tables of the database stand-in (DM2WebDB).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Result_XML_Classes;
using XmlManagedMsg;

namespace com.pelvevel.biz.container
{
    public class ContainerManagement
    {
        public GetContainersResp getContainers(GetContainersReq request)
        {
            GetContainersResp response = new GetContainersResp();
            foreach (DataRow row in Database.Rows(Database.ContainerTable, r => r["UserGuid"].ToString() == (request.userGuid ?? "")
                && r["ContainerType"].ToString() == request.entityType.ToString()))
            {
                response.containers.Add(Database.ToContainer(row));
            }
            return response;
        }

        /// <summary>
        /// ADD creates the container; an empty name, or one that a container of that type has, is
        /// an error.
        /// </summary>
        public ContainerOperationResp performContainerOperation(ContainerOperationReq request)
        {
            ContainerOperationResp response = new ContainerOperationResp();
            string name = request.container.containerName;
            if (string.IsNullOrEmpty(name) || Database.FindContainer(name, request.entityType) != null)
            {
                response.errList.Add(Failure("Container name [" + name + "] is empty or taken"));
                return response;
            }
            DataRow row = Database.AddContainer(name, request.entityType, request.userGuid, request.container.description);
            LegalHold legalHold = request.container.legalHold;
            if (legalHold != null)
            {
                row["StoragePolicy"] = legalHold.storagePolicy;
                row["RetentionPeriod"] = legalHold.retentionPeriod;
                row["IsReferenceCopy"] = legalHold.isReferenceCopy;
            }
            Database.Save();
            response.container = Database.ToContainer(row);
            return response;
        }

        /// <summary>
        /// Adds the items of orgContainer, or else the hits of searchRequest, to container; each
        /// item once.
        /// </summary>
        public GenericResp PerformContainerItemOperation(ContainerItemOpearationReq request, EventOperation eventOp, bool isAsync)
        {
            GenericResp response = new GenericResp();
            List<DataRow> hits = request.orgContainer == null ? IndexSearch.Find(request.searchRequest) : null;
            if (request.container == null || (request.orgContainer == null && hits == null))
            {
                response.errList.Add(Failure("No container, or no items to add to it"));
                return response;
            }
            IEnumerable<ResultItem> items = hits == null
                ? Database.ItemsOf(request.orgContainer.containerGuid).Select(Database.ReadItem)
                : IndexSearch.ToResultItems(hits);
            Database.AddItems(request.container.containerGuid, items, request.jobId);
            return response;
        }

        internal static Error Failure(string message)
        {
            Error error = new Error();
            error.errLogMessage = message;
            return error;
        }
    }

    public static class ContainerUtils
    {
        /// <summary>
        /// The name of a "Name &lt;address&gt;" sender, else the sender as given.
        /// </summary>
        public static string getOwnerName(string from)
        {
            int bracket = from.IndexOf('<');
            return bracket > 0 ? from.Substring(0, bracket).Trim() : from;
        }
    }
}

namespace com.pelvevel.biz.legalhold
{
    public class LegalHoldImpl
    {
        public bool isLegalHoldNameExist(string legalHoldName)
        {
            return new dmLegalHold().Exists(legalHoldName);
        }

        public Container getLegalHold(string legalHoldName, string userGuid)
        {
            return Database.ToContainer(Database.FindContainer(legalHoldName, DM2EntityType.LEGAL_HOLD));
        }

        /// <summary>
        /// Drops the items that the job added to the hold; false when there were none.
        /// </summary>
        public bool PruneLegalHoldItemsToBackup(string containerGuid, int jobId)
        {
            DataRow[] added = Database.ItemsOf(containerGuid).Where(r => (int)r["AddedByJob"] == jobId).ToArray();
            foreach (DataRow row in added)
            {
                row.Table.Rows.Remove(row);
            }
            Database.Save();
            return added.Length > 0;
        }
    }
}

namespace com.pelvevel.biz.restore
{
    public class RestoreAll
    {
        /// <summary>
        /// Puts every hit of the request into the container, each once, and records the event.
        /// </summary>
        public CVGuiDataContract.StartPowerRestoreResp restoreAll(RestoreAllReq request, bool addToContainer, bool isCompliance, int jobId, EventOperation eventOp)
        {
            CVGuiDataContract.StartPowerRestoreResp response = new CVGuiDataContract.StartPowerRestoreResp();
            List<DataRow> hits = IndexSearch.Find(request.searchRequest);
            if (hits == null || request.container == null || string.IsNullOrEmpty(request.container.containerGuid))
            {
                CVGuiDataContract.Error error = new CVGuiDataContract.Error();
                error.errorString = "No container, or a search request without keyword";
                response.errList.Add(error);
                return response;
            }
            Database.AddItems(request.container.containerGuid, IndexSearch.ToResultItems(hits), jobId);
            if (eventOp != null)
            {
                Database.AddRow("Events", eventOp.type.ToString(), eventOp.containerGuid, XMLEncoder.encode(eventOp));
                Database.Save();
            }
            return response;
        }
    }
}

namespace com.pelvevel.biz.search
{
    public class SearchImpl
    {
        /// <summary>
        /// The job ids of the map that the index holds items for on the commcell.
        /// </summary>
        public List<long> GetEligbleJobIds(Dictionary<long, long> jobIdMap, int cloudId, int commcellId)
        {
            HashSet<long> indexedJobs = new HashSet<long>(Database.Rows(Database.IndexTable, r => (int)r["CommCellNo"] == commcellId).Select(r => (long)r["JobId"]));
            return jobIdMap.Keys.Where(indexedJobs.Contains).ToList();
        }
    }
}

namespace com.pelvevel.biz.BulkJobOption
{
    public static class Helper
    {
        /// <summary>
        /// null when the XML does not decode.
        /// </summary>
        public static ComplianceDirector getCompDireObj(string directorXml)
        {
            ComplianceDirector director = new ComplianceDirector();
            return XMLDecoder.ReadXml(directorXml, director) == null ? null : director;
        }
    }

    /// <summary>
    /// Runs a compliance director: its search, then its hits into its review set.
    /// </summary>
    public class ServiceRequest
    {
        public Action delgSetQuitFlag;
        public List<string> Errors;
        public bool RetryPreferred;
        public bool considerStatusAsJob;
        public long searchHits;
        private bool m_quit;

        public bool SubmitOperation(ComplianceDirector director, int jobId)
        {
            delgSetQuitFlag = delegate { m_quit = true; };
            Errors = new List<string>();
            RetryPreferred = false;
            List<DataRow> hits = IndexSearch.Find(director.searchRequest);
            if (hits == null)
            {
                return false;
            }
            searchHits = hits.Count;
            considerStatusAsJob = true;
            if (m_quit)
            {
                RetryPreferred = true;
                return false;
            }
            DataRow reviewSet = Database.FindContainer(director.reviewSetName, DM2EntityType.RESULT_SET)
                ?? Database.AddContainer(director.reviewSetName, DM2EntityType.RESULT_SET, "", "Created by a bulk compliance job");
            foreach (ResultItem item in Database.AddItems(reviewSet["ContainerGuid"].ToString(), IndexSearch.ToResultItems(hits), jobId))
            {
                Errors.Add("Item [" + item.ContentId + "] is already in review set [" + director.reviewSetName + "]");
            }
            return true;
        }
    }
}

namespace pelvevel.utils
{
    public static class LogUtil
    {
        private static EvDebugDM2Wrapper s_logger = new EvDebugDM2Wrapper();

        /// <summary>
        /// Sets up the job's logger, writing to "focus/applicationName.log".
        /// </summary>
        public static void Initialize(string applicationName, string focus, bool isJob, ulong jobId)
        {
            s_logger = new EvDebugDM2Wrapper(focus, applicationName);
        }

        public static EvDebugDM2Wrapper getLogger()
        {
            return s_logger;
        }
    }

    public static class WebUtilities
    {
        /// <summary>
        /// The cache share is the DM2 staging folder: connected when it exists.
        /// </summary>
        public static bool InitializeUncConnection()
        {
            return Directory.Exists(dmConf.StagingPath);
        }
    }
}
