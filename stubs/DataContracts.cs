// Stand-in for the data contracts of the content indexing, common and GUI services: the messages
// that SysaVan and the stand-in services exchange as XML (see XmlManagedMsg). Lists start empty.
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class Error
    {
        public string errLogMessage;
    }

    public class GenericReq
    {
        public string messageName;
        public string ver;
        public string genericReqObject;
        public string token;
    }

    public class GenericResp
    {
        public List<Error> errList = new List<Error>();
        public string genericRespObject;
    }

    public class SearchRequest
    {
        public CVSearchReq searchReq90;
    }

    public class CVSearchReq
    {
        public AdvSearchGrp advSearchGrp;
        public SearchProcessingInfo searchProcessingInfo;
    }

    public class AdvSearchGrp
    {
        public CVSearchKeyword cvSearchKeyword;
    }

    public class CVSearchKeyword
    {
        public string keyword;
    }

    public class SearchProcessingInfo
    {
        public long resultOffset;
        public uint pageSize;
    }

    public class CVSearchResp
    {
        public List<Error> errList = new List<Error>();
        public ProcessingInfo proccessingInfo;
    }

    public class ProcessingInfo
    {
        public long totalHits;
    }

    public enum DM2EntityType
    {
        RESULT_SET,
        LEGAL_HOLD
    }

    public enum SiteMode
    {
        SITE_DM
    }

    public class Container
    {
        public string containerGuid;
        public string containerName;
        public DM2EntityType containerType;
        public string description;
        public LegalHold legalHold;
    }

    public class LegalHold
    {
        public string name;
        public string description;
        public string emailIds;
        public string userId;
        public int storagePolicy;
        public int retentionPeriod;
        public int isReferenceCopy;
    }

    public class UserInfo
    {
        public string userGuid;
        public string userName;
    }

    public class GetContainersReq
    {
        public string userGuid;
        public DM2EntityType entityType;
    }

    public class GetContainersResp
    {
        public List<Container> containers = new List<Container>();
    }

    public class ContainerOperationReq
    {
        public Container container;
        public DM2EntityType entityType;
        public CommonDataContract.OperationType operationType;
        public string userGuid;
        public SiteMode fromSite;
    }

    public class ContainerOperationResp
    {
        public List<Error> errList = new List<Error>();
        public Container container;
    }

    public enum ContainerItemOpOn
    {
        RESULT_SET,
        SEARCH_QUERY
    }

    public enum ContainerItemOpType
    {
        ADD
    }

    public class ContainerItemOpearationReq
    {
        public int jobId;
        public bool isCompliancePolicy;
        public ContainerItemOpOn operationOn;
        public ContainerItemOpType operationType;
        public string searchRequest;
        public Container orgContainer;
        public Container container;
        public UserInfo userInfo;
    }

    public enum ERetrieveAllContext
    {
        RETRIEVE_ALL_CONTEXT_REVIEWSET
    }

    public class RestoreAllReq
    {
        public UserInfo userInfo;
        public Container container;
        public string searchRequest;
        public ERetrieveAllContext eContext;
    }

    public enum EventType
    {
        EVENT_RETRIEVE_ALL
    }

    public enum ParamName
    {
        RESULTSIGN_SOURCE,
        RESULTSIGN_CONTAINER_GUID,
        RESULTSIGN_SEARCH_CRITERIA,
        ITEM_COUNT
    }

    public enum ItemSource
    {
        REVIEW_SETS
    }

    public class ParamNameValuePair
    {
        public ParamName paramName;
        public string paramValue;
    }

    public class EventOperation
    {
        public EventType type;
        public string containerGuid;
        public string userGuid;
        public List<ParamNameValuePair> paramList = new List<ParamNameValuePair>();
    }

    /// <summary>
    /// A bulk compliance job: the search to run and the review set that gets its hits.
    /// </summary>
    public class ComplianceDirector
    {
        public CVSearchReq searchRequest;
        public string reviewSetName;
    }
}

namespace CommonDataContract
{
    public enum OperationType
    {
        ADD
    }
}

namespace CVGuiDataContract
{
    public class Error
    {
        public string errorString;
    }

    public class StartPowerRestoreResp
    {
        public List<Error> errList = new List<Error>();
    }
}
