/*
 * Wraps a content-index search and its follow-on operations behind one parameter object and a few
 * job drivers. CVSearchAndDBParams holds a ServerParams and a SearchParams and forwards most of
 * its properties to them. Each driver is given one and, while being constructed, passes its
 * connection strings, staging path, web client host name and focus to dmConf.SetDBInfo. CVSearch
 * and CVWebServerSearchAPI run the search through a SearchResultsManager and page with
 * GetNextPage; the web API also adds each page to the restore bin and then does tagging, legal
 * hold or ERM submission. CVBulkOperationJob deserializes a ComplianceDirector from a string,
 * submits it to a bulk service request and maps the outcome to State.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading.Tasks;
using DM2ContentIndexingDataContract;
using DM2WebLib;
using System.Xml.Serialization;
using System.Collections.Generic;
using DM2WebLib.Users;
using System.Diagnostics;
using pelvevel.utils;

namespace SysaVan
{
    /// <summary>
    /// Plain holder for four settings, with no validation; until set, the IDs are 0 and the strings
    /// are null.
    /// </summary>
    public class CIServerConfig
    {
        int _cloudID;
        string _CIServerURL;
        int _clientID;
        string _clientName;

        public CIServerConfig()
        {
        }

        #region Properties
        public int CloudID
        {
            get { return _cloudID; }
            set { _cloudID = value; }
        }
        
        public string CIServerURL
        {
            get { return _CIServerURL; }
            set { _CIServerURL = value; }
        }
        
        public int ClientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }
        
        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }
        #endregion
    }

    
    /// <summary>
    /// The public static fields are not readonly, so any code can reassign them; the const members
    /// are fixed at compile time. SearchParams takes its default page size from here.
    /// </summary>
    class Constants
    {
        public static string COMMA_SEPARATOR = ",";
        public static string SEMICOLON_SEPARATOR = ";";
        public static string HTML_QUOTE = "&quot;";
        public static string COLON_SEPARATOR = ":";
        public static string COLUMN_SEPERATOR = "^";

        public static int EXISTING_LH = 1;
        public static int NEW_LH = 2;
        
        public static string INFINITE_RETENTION = "-1";
        public static string NO_RETENTION = "0";

        public const string MODULENAME = "SysaVan";
        public const int DEFAULT_PAGE_SIZE = 1000;
        /// <summary>
        /// Each operation flag is its own bit, so flags combine with OR and are tested with AND;
        /// for example 0x1 | 0x8 = 9 asks for search plus writing result XML.
        /// </summary>
        public const int CV_SEARCHDBOP_SEARCH = 0x1;
        public const int CV_SEARCHDBOP_MAKERESULTSET_WITH_RESULTS = 0x2;
        public const int CV_SEARCHDBOP_RESTORE_RESULTS = 0x4;
        public const int CV_SEARCHDBOP_WRITE_RESULT_XML = 0x8;
        public const string CULTURE_INFO = "en-US";
        public const int FSiDA_AppType = 42;
        public const string WEB_SERVER_CLIENT_NAME = "CommClientName";
    }

   

    /// <summary>
    /// This class for Regular searches.
    /// </summary>
    public class CVSearch
    {
        /// <summary>
        /// Built once in the constructor, after SetDBInfo, so the manager is created with the
        /// database settings already in place.
        /// </summary>
        SearchResultsManager m_searchMgr;
        CVSearchAndDBParams m_Params;

        /// <summary>
        /// Hands the DB settings on and creates the results manager with its search object at
        /// once, as the web API does.
        /// </summary>
        public CVSearch(CVSearchAndDBParams p_params)
        {
            m_Params = p_params;
            dmConf.SetDBInfo(m_Params.CSConnectionString, m_Params.DM2ConnectionString, m_Params.DM2StagingPath, m_Params.DM2WebClientHostName, m_Params.Focus);
            m_searchMgr = new SearchResultsManager(m_Params);
            m_searchMgr.CreateSearchObject();
        }
        
        bool validateForSearch()
        {
            return true;
        }

        /// <summary>
        /// This routine performs search.
        /// </summary>
        /// <param name="numResults">Caller gets back number of searchresults.</param>
        public bool doSearch(out int numResults)
        {
            // bOk keeps the outcome of the first search, while ret is reused to drive paging, so
            // the return value says nothing about how paging ended.
            bool ret = false;
            bool bOk = false;
            numResults = 0;

            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();

            if (!validateForSearch())
            {
                Logger.instance().DebugLvl(methodName, 1, "Invalid parameters specified for search.");
                return false;
            }

            // NumResults is read straight after the search and handed to the caller even when the
            // search failed, in which case it is whatever the manager reports.
            bOk = m_searchMgr.PerformSearch();
            
            numResults = m_searchMgr.NumResults;
            
            ret = bOk;
            // Fetches pages until GetNextPage returns false; the pages are not processed here. If
            // the search failed, ret starts false and the loop never runs.
            while (ret == true)
            {
                ret = m_searchMgr.GetNextPage();
            }

            return bOk;
        }
    }
    
    struct OUTStruct 
    {
        public int m_jobid;
    };


    internal class ServerParams
    {
        
        public int BasePort { get; set; }
        public string FastServer { get; set; }

        public string RestoreFolder { get; set; }
        
        public string Domain { get; set; }
        
        public string Host { get; set; }
        
        public string OutputFolder { get; set; }
        
        public string ResultXMLFolder { get; set; }
        
        public string DM2ConnectString { get; set; }
        
        public string CSConnectString { get; set; }

        public string DM2StagingPath { get; set; }

        public string WebClientHostName { get; set; }

        /// <summary>
        /// BasePort defaults to 13000 and ResultXMLFolder to the relative name "ResultXMLs";
        /// FastServer, Domain, Host, DM2StagingPath and WebClientHostName stay null until set.
        /// </summary>
        public ServerParams()
        {
            BasePort = 13000;
            RestoreFolder = "";
            OutputFolder = "";
            ResultXMLFolder = "ResultXMLs";
            DM2ConnectString = "";
            CSConnectString = "";

        }

        /// <summary>
        /// Logs only FastServer, RestoreFolder, Domain and BasePort; the connection strings and the
        /// other folders are left out of the text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" ServerParams:  ");
            sb.AppendFormat(" FastServer: [{0}]", FastServer);
            sb.AppendFormat(" RestoreFolder: [{0}]", RestoreFolder);
            sb.AppendFormat(" Domain: [{0}]", Domain);
            sb.AppendFormat(" Fast Base Port: [{0}]", BasePort.ToString());
            return sb.ToString();
        }

       
    }

    /// <summary>
    /// This class contains all the search related parameters that
    /// were set by UI.
    /// </summary>
    internal class SearchParams
    {
        public int PageSize { get; set; }
        public string XMLInputFile { get; set; }
        public string XMLString { get; set; }
        public string Keywords { get; set; }
        public string RawFQLString { get; set; }
        public string RawFQLInputFile { get; set; }
        public UserType UserType { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string UserGUID { get; set; }
        public ArrayList TagsToAdd { get; set; }
        public ArrayList TagsToDelete { get; set; }
        public string LegalHoldName { get; set; }
        public int LegalHoldSP { get; set; }
        public int LHretentionTime { get; set; }
        public bool CreateNewLH { get; set; }
        public bool DoLegalHold { get; set; }
        public bool DoAddToResultSet { get; set; }
        public int LHDestClientID { get; set; }
        public string ERMConnectorInfo { get; set; }
        public int ReviewSetOpt { get; set; }
        public bool DoReferenceCopy { get; set; }

        public CVSearchAndDBParams.CVSearchObjectType SearchObjType { get; set; }
        /// <summary>
        /// The tag lists start empty rather than null, because processAllResultsAfterSearch reads
        /// their Count directly; assigning null through TagListAdd or TagListDelete would make that
        /// call throw. LegalHoldSP starts at -1 and SearchObjType is not set here.
        /// </summary>
        public SearchParams()
        {
            PageSize = Constants.DEFAULT_PAGE_SIZE;
            UserType = UserType.LOCAL_USER;
            TagsToAdd = new ArrayList();
            TagsToDelete = new ArrayList();
            LegalHoldSP = -1;
            LHretentionTime = 0;
            CreateNewLH = false;
            DoLegalHold = false;
            DoReferenceCopy = false;
        }

        /// <summary>
        /// Only the page size appears in this text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" SearchParams:  ");
            sb.AppendFormat(" PageSize: [{0}]", PageSize.ToString());
            return sb.ToString();
        }
    }

    /// <summary>
    /// Facade passed to every driver. Most properties read and write the inner ServerParams or
    /// SearchParams, so the value lives there. OpFlags, ResultSetName, ApplicationName, Focus,
    /// JobID and CompDirectorObject are stored on this object itself.
    /// </summary>
    public class CVSearchAndDBParams
    {
        private ServerParams m_serverParams;
        private SearchParams m_searchParams;

        
        // option flags/bits: search, create result, restore/copy, write XML(s)
        private int m_opFlags;

        /// <summary>
        /// Result Set Name
        /// </summary>
        private string m_ResultSetName;

        //This defines the component name that is trying to use SysaVan component
        //This will be used for debugging.
        private string m_appName;
        
        //This defines the path to log the debug info for the application 
        //using the SysaVan component
        //This will be used for debugging.
        private string m_focus;

        private int m_jobId;
        private string m_compDirectorObject;

        public CVSearchAndDBParams()
        {
            m_serverParams = new ServerParams();
            m_searchParams = new SearchParams();
        }
        /// <summary>
        /// Members start at 1, so a SearchParams that was never assigned a type holds 0, which
        /// matches neither FAST_70 nor FAST_90.
        /// </summary>
        public enum CVSearchObjectType
        {
            FAST_70 = 1,
            FAST_90 = 2
        }
        public bool DoAddToResultSet
        {
            get { return m_searchParams.DoAddToResultSet; }
            set { m_searchParams.DoAddToResultSet = value; }
        }

        public bool DoLegalHold
        {
            get { return m_searchParams.DoLegalHold; }
            set { m_searchParams.DoLegalHold = value; }
        }

        public bool DoReferenceCopy
        {
            get { return m_searchParams.DoReferenceCopy; }
            set { m_searchParams.DoReferenceCopy = value; }
        }

        public string LegalHoldName
        {
            get { return m_searchParams.LegalHoldName; }
            set { m_searchParams.LegalHoldName = value; }
        }

        public int LegalHoldSP
        {
            get { return m_searchParams.LegalHoldSP; }
            set { m_searchParams.LegalHoldSP = value; }
        }

        public int LHretentionTime
        {
            get { return m_searchParams.LHretentionTime; }
            set { m_searchParams.LHretentionTime = value; }
        }

        public bool CreateNewLH
        {
            get { return m_searchParams.CreateNewLH; }
            set { m_searchParams.CreateNewLH = value; }
        }

        /// <summary>
        /// Returns the same ArrayList instance that SearchParams holds, so adding items to it
        /// changes the parameters directly; the tag lists decide whether
        /// processAllResultsAfterSearch does tagging.
        /// </summary>
        public ArrayList TagListAdd
        {
            get { return m_searchParams.TagsToAdd; }
            set { m_searchParams.TagsToAdd = value; }
        }

        public ArrayList TagListDelete
        {
            get { return m_searchParams.TagsToDelete; }
            set { m_searchParams.TagsToDelete = value; }
        }

        public string DM2StagingPath
        {
            get { return m_serverParams.DM2StagingPath; }
            set { m_serverParams.DM2StagingPath = value; }
        }

        public string DM2WebClientHostName
        {
            get { return m_serverParams.WebClientHostName; }
            set { m_serverParams.WebClientHostName = value; }
        }

        public string DM2ConnectionString
        {
            get { return m_serverParams.DM2ConnectString; }
            set { m_serverParams.DM2ConnectString = value; }
        }

        public string CSConnectionString
        {
            get { return m_serverParams.CSConnectString; }
            set { m_serverParams.CSConnectString = value; }
        }

        public string XMLInputFile { get => m_searchParams.XMLInputFile; set => m_searchParams.XMLInputFile = value; }
        public string Keywords { get => m_searchParams.Keywords; set => m_searchParams.Keywords = value; }
        public string RawFQLInputFile { get => m_searchParams.RawFQLInputFile; set => m_searchParams.RawFQLInputFile = value; }
        public string XMLString { get => m_searchParams.XMLString; set => m_searchParams.XMLString = value; }
        public string RawFQLString { get => m_searchParams.RawFQLString; set => m_searchParams.RawFQLString = value; }
        public UserType UserType { get => m_searchParams.UserType; set => m_searchParams.UserType = value; }
        public string User { get => m_searchParams.User; set => m_searchParams.User = value; }
        public int BasePort { get => m_serverParams.BasePort; set => m_serverParams.BasePort = value; }
        public string FastServer { get => m_serverParams.FastServer; set => m_serverParams.FastServer = value; }
        public string RestoreFolder { get => m_serverParams.RestoreFolder; set => m_serverParams.RestoreFolder = value; }
        public string Domain { get => m_serverParams.Domain; set => m_serverParams.Domain = value; }
        public string Host { get => m_serverParams.Host; set => m_serverParams.Host = value; }
        public string OutputFolder { get => m_serverParams.OutputFolder; set => m_serverParams.OutputFolder = value; }
        public string ResultXMLFolder { get => m_serverParams.ResultXMLFolder; set => m_serverParams.ResultXMLFolder = value; }
        public int PageSize { get => m_searchParams.PageSize; set => m_searchParams.PageSize = value; }
        public string Password { get => m_searchParams.Password; set => m_searchParams.Password = value; }
        public string UserGUID { get => m_searchParams.UserGUID; set => m_searchParams.UserGUID = value; }
        /// <summary>
        /// Combination of the CV_SEARCHDBOP bits in Constants; nothing here checks which bits are
        /// set.
        /// </summary>
        public int OpFlags { get => m_opFlags; set => m_opFlags = value; }
        public string ResultSetName { get => m_ResultSetName; set => m_ResultSetName = value; }
        public string ApplicationName { get => m_appName; set => m_appName = value; }
        public string Focus { get => m_focus; set => m_focus = value; }
        /// <summary>
        /// Drivers cast this to ulong for logging, so a negative ID would appear as a very large
        /// unsigned number.
        /// </summary>
        public int JobID { get => m_jobId; set => m_jobId = value; }
        public int LHDestClientID { get => m_searchParams.LHDestClientID; set => m_searchParams.LHDestClientID = value; }
        /// <summary>
        /// Any non-empty value makes processAllResultsAfterSearch treat the job as having ERM
        /// selected.
        /// </summary>
        public string ERMConnectorInformation { get =>m_searchParams.ERMConnectorInfo; set => m_searchParams.ERMConnectorInfo = value; }
        public int ReviewSetOption { get => m_searchParams.ReviewSetOpt; set => m_searchParams.ReviewSetOpt = value; }
        public CVSearchObjectType SearchObjectType { get => m_searchParams.SearchObjType; set => m_searchParams.SearchObjType = value; }
        public string CompDirectorObject { get => m_compDirectorObject; set => m_compDirectorObject = value; }
    }

    /// <summary>
    /// Only keeps the parameters it was given.
    /// </summary>
    public class CVWebServer
    {
        CVSearchAndDBParams m_Params;
        public CVWebServer(CVSearchAndDBParams p_params)
        {
            m_Params = p_params;
        }
    }

    /// <summary>
    /// This class performs a search operations for the WEB server.
    /// </summary>
    public class CVWebServerSearchAPI
    {
        CVSearchAndDBParams m_Params;
        private Logger m_logger;
        /// <summary>
        /// Set only at the end of init, after the logger and database settings are configured;
        /// doOperations will not search while it is false.
        /// </summary>
        private bool m_isInited;

        SearchResultsManager m_searchMgr;

        // Track search operation status. Used by the WEB server app
        private bool m_failed;
        /// <summary>
        /// Set to true by processAllResultsAfterSearch and never reset, so once set they stay set
        /// for later calls on the same instance.
        /// </summary>
        bool isTaggingSelected;
        bool isERMSelected;
        /// <summary>
        /// When false, processResultsPerPage skips AddAllItemsToRestoreBin and reports success, so
        /// pages are only fetched.
        /// </summary>
        public bool EnableResultsProcessing { get; set; }

        public CVWebServerSearchAPI(CVSearchAndDBParams p_params)
        {
            m_Params = p_params;
            init();
        }

        /// <summary>
        /// Must finish before any search, because SetDBInfo has to run before getSearchMgr builds
        /// the manager. The new Logger wraps a debug writer made from Focus and ApplicationName.
        /// </summary>
        private void init()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            EnableResultsProcessing = true;
            EvDebugDM2Wrapper evd = new EvDebugDM2Wrapper(m_Params.Focus, m_Params.ApplicationName);
            evd.ModuleName = m_Params.ApplicationName;

            m_logger = new Logger(evd);
            dmConf.SetDBInfo(m_Params.CSConnectionString, m_Params.DM2ConnectionString, m_Params.DM2StagingPath, m_Params.DM2WebClientHostName, m_Params.Focus);
            
            m_isInited = true;
        }

        /// <summary>
        /// Runs the full job: doSearch fetches and processes every page, then, if there are
        /// results, processAllResultsAfterSearch does tagging, legal hold or ERM. It returns true
        /// only when both of those succeed.
        /// </summary>
        public bool doOperations()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool bContinue = false;
            
            if (!m_isInited)
            {
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "Not Inited properly{0}.");
                m_failed = true;
            }
            else if( !doSearch())
            {
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "Unable to perform search.");
                m_failed = false;
                
            }
            else if (getSearchMgr().NumResults > 0)
            {
                if (!processAllResultsAfterSearch())
                {
                    m_failed = false;
                }
                else
                    bContinue = true;
            }
            else
            {
                m_failed = false;
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, 
                    "Nothing found on search so ignoring other options" +
                    " if they are selected like restore/legal hold/tagging.",String.Empty);
            }

            return bContinue;
            
        }

        /// <summary>
        /// Creates the manager on first use and calls CreateSearchObject once at that point.
        /// ContinueSearching, CheckForLastPage and the doSearch loop read m_searchMgr directly, so
        /// one of the methods that goes through this getter must run before them.
        /// </summary>
        private SearchResultsManager getSearchMgr()
        {
            if (m_searchMgr == null)
            {
                m_searchMgr = new SearchResultsManager(m_Params);
                m_searchMgr.CreateSearchObject();
            }
            return m_searchMgr;
        }
        bool validateForSearch()
        {
            return true;
        }
        /// <returns>Request submission successful or not</returns>
        public bool SubmitItemsForReferenceCopy()
        {
            string methodName = "SubmitItemsForReferenceCopy()";
            Logger.instance().DebugLvl(methodName, 2, " Items will be submitted to LegalHold with RefCopy enabled");
            bool response = false;
            try
            {
                // Perform search to get results in search param
                response = getSearchMgr().PerformSearch();
                if (response)
                {
                    bool submitResult = getSearchMgr().SubmitToLH(true);
                    if (!submitResult)
                    {
                        Logger.instance().DebugLvl(methodName, 1, "Submit to Legalhold with reference copy failed.");
                        m_failed = true;
                        response = false;
                    }
                    else
                        response = true;
                }
                else
                {
                    Logger.instance().DebugLvl(methodName, 1, "Search failed to get total count of hits.");
                    m_failed = true;
                }
            }
            catch( Exception ex)
            {
                Logger.instance().logException(methodName, ex);
                m_failed = true;
                response = false;
            }
            return response;
        }
        /// <summary>
        /// Builds a new SearchImpl on every call and returns its result unchanged.
        /// </summary>
        public List<long> GetElligbleJobIds(Dictionary<long, long> jobIdMap, int cloudId, int commcellID)
        {
            return new com.pelvevel.biz.search.SearchImpl().GetEligbleJobIds(jobIdMap, cloudId, commcellID);
        }
        /// <summary>
        /// This routine performs search for WEB server. It doesn't go to next page.
        /// </summary>
        public bool PerformSearch()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            
            try
            {

                if (!validateForSearch())
                {
                    Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "Invalid parameters specified for search.");
                    m_failed = true;
                    return false;
                }

                if (getSearchMgr().PerformSearch())
                {
                    if (!processResultsPerPage())
                    {
                        m_failed = true;
                        return false;
                    }

                }
                else
                {
                    getSearchMgr().UpdateItemStatusForPrevRun();
                    m_failed = true;
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.instance().DebugLvl(methodName, 1, "Message: [{0}] ", e.Message);
                Logger.instance().DebugLvl(methodName, 1, "Stack Trace [{0}]", e.StackTrace);
                Logger.instance().DebugLvl(methodName, 1, "Source [{0}]", e.Source);
                return false;
            }
        }

        /// <summary>
        /// This routine continues with nextpage search.
        /// </summary>
        public bool ContinueSearching()
        {
            if (m_searchMgr.GetNextPage())
            {
                if(!processResultsPerPage())
                {
                    m_failed = true;
                    return false;
                }
            }
            else
            {
                m_failed = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes through the manager's last-page check; needs the manager to exist, as
        /// ContinueSearching does.
        /// </summary>
        public bool CheckForLastPage()
        {
            return (m_searchMgr.IsThisLastPage());

        }

        /// <summary>
        /// This routine performs search.
        /// </summary>
        private bool doSearch()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool ret = false;

            if (!validateForSearch())
            {
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "Invalid parameters specified for search.");
                m_failed = true;
                return false;
            }

            // && short-circuits, so NumResults is read only after a successful search.
            ret = getSearchMgr().PerformSearch() && getSearchMgr().NumResults > 0;

            if (ret)
            {
                if (!processResultsPerPage())
                {
                    m_failed = true;
                    return false;
                }
            }
            else
            {
                m_failed = true;
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "No results found for search.");
                return false;
            }
           
            while (ret == true)
            {
                ret = m_searchMgr.GetNextPage();
                if (ret)
                {
                    if (!processResultsPerPage())
                    {
                        m_failed = true;
                        return false;
                    }
                }
                else
                {
                    m_failed = false;
                    return true;
                }
            }
            return true;
           
        }
        /// <summary>
        /// This API returns total number of search results, 
        /// i.e. MAX_RETURN_RESULT_COUNT  out of 
        /// TOTAL_HALF_JOINED_COUNT
        /// </summary>
        public int getTotalResultsFromSearch()
        {
            return getSearchMgr().NumResults;
        }
       
        /// <summary>
        /// This routine is for WEB Applications.
        /// </summary>
        private bool processResultsPerPage()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool bok = false;
            if (EnableResultsProcessing && !getSearchMgr().AddAllItemsToRestoreBin())
            {
                m_failed = false;
            }
            else
            {
                bok = true;
            }
            return bok;
        }
        /// <summary>
        /// This routine performs all operations. We have search performed first, 2nd step results handed over
        /// to destinations for copy to FileServer and submission to Legal Hold adds.
        /// </summary>
        public bool processAllResultsAfterSearch()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            // Cleared first so the return value reflects only this call's steps.
            m_failed = false;

            //do tagging first
            if (m_Params.TagListAdd.Count > 0 || m_Params.TagListDelete.Count > 0)
            {
                isTaggingSelected = true;
                if (!getSearchMgr().SubmitForTagging())
                {
                    m_failed = true;
                    return false;
                }
            }
            // Any non-empty connector string turns on ERM; null counts as empty.
            if (!string.IsNullOrEmpty(m_Params.ERMConnectorInformation))
            {
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "ERM option has been selected for this job");
                isERMSelected = true;
            }
            if (m_Params.DoLegalHold)
            {
                if (!getSearchMgr().SubmitForLegalHold(isTaggingSelected, isERMSelected))
                {
                    m_failed = true;
                }
            }
            //If only ERM is selected for this job, then also job will fail if exceptions occurs
            else if (isERMSelected && !getSearchMgr().PopulateERMOptions())
            {
                m_failed = true;                
            }

            return (!m_failed);
           
        }

    }


    /// <summary>
    /// Each instance handles one bulk job. The constructor sets up logging for the job ID, creates
    /// the service request, sets the database info and starts a background connection attempt.
    /// doOperation submits the deserialized director and records the outcome in State;
    /// OperationOnQuitFlagSet passes a quit request on to the service.
    /// </summary>
    public class CVBulkOperationJob
    {
        private Logger m_logger;
        CVSearchAndDBParams m_Params;
        com.pelvevel.biz.BulkJobOption.ServiceRequest service;
        /// <summary>
        /// Set to true by OperationOnQuitFlagSet and never set back to false within this class.
        /// </summary>
        public bool isQuitflagenabled = false;
      
        public CVBulkOperationJob(CVSearchAndDBParams p_params)
        {
            m_Params = p_params;
            init();
        }

        /// <summary>
        /// LogUtil.Initialize must come before getLogger. service is created here, so it is
        /// non-null for the rest of the object's life.
        /// </summary>
        private void init()
        {
            string methodName = Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            LogUtil.Initialize(m_Params.ApplicationName, m_Params.Focus, true, (ulong)m_Params.JobID);
            EvDebugDM2Wrapper evd = LogUtil.getLogger();

            m_logger = new Logger(evd);
            service = new com.pelvevel.biz.BulkJobOption.ServiceRequest();
            dmConf.SetDBInfo(m_Params.CSConnectionString, m_Params.DM2ConnectionString, m_Params.DM2StagingPath, m_Params.DM2WebClientHostName, m_Params.Focus);
            // Returns at once, without waiting for the connection, so doOperation may start before
            // the connection attempt has finished.
            InitializeUncConnection();



        }

        /// <summary>
        /// Returns false when the director cannot be deserialized or an exception is thrown; in
        /// those cases State keeps its previous value, which for a new job is the enum default. On
        /// success, no errors gives SUCCESS and any errors give PARTIAL_SUCCESS; on failure, the
        /// service's RetryPreferred chooses RETRY_PREFERRED over FAILED.
        /// </summary>
        public bool doOperation()
        {
            bool bOK = false;
            string methodName = "CVBulkOperationJob:doOperation";
            try
            {
                ComplianceDirector complianceDirector = com.pelvevel.biz.BulkJobOption.Helper.getCompDireObj(m_Params.CompDirectorObject);
                if (complianceDirector == null)
                {
                    Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, " UnSerialization failed for complianceDirector");
                }
                else
                {
                    bOK = service.SubmitOperation(complianceDirector, m_Params.JobID);
                    if (bOK)
                    {
                        State = (service.Errors == null || service.Errors.Count == 0) ?
                                    OperationState.SUCCESS : OperationState.PARTIAL_SUCCESS;
                    }
                    else
                        State = service.RetryPreferred ? OperationState.RETRY_PREFERRED : OperationState.FAILED;
                }
                
            }
            catch (Exception ex)
            {
                Logger.instance().logException(methodName, ex);
            }
            return bOK;
        }
        /// <summary>
        /// If the service has not assigned its quit delegate yet, the request is only logged and
        /// recorded in isQuitflagenabled; it is not queued for later.
        /// </summary>
        public void OperationOnQuitFlagSet()
        {
            string methodName = "CVBulkOperationJob:OperationOnQuitFlagSet";

            isQuitflagenabled = true;
            Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, "**************QUIT FLAG SET**************");
            if (service.delgSetQuitFlag != null)
            {
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, " Passing Quit Flag signal to delegate method.");
                service.delgSetQuitFlag();
            }
            else
            {
                Logger.instance().DebugLvl(methodName, 1, (ulong)m_Params.JobID, " Cannot Pass Quit Flag signal to delegate method, as it is not initialized.");
            }
        }

        /// <summary>
        /// Reports the service's flag, or false if there is no service.
        /// </summary>
        public bool ShouldMarkStatusAsJob()
        {
            bool flag = false;

            if (service != null)
            {
                flag = service.considerStatusAsJob;
            }

            return flag;
        }

        /// <summary>
        /// Reports the service's hit count, or 0 if there is no service.
        /// </summary>
        public long GetSearchHits()
        {
            long searchHits = 0;

            if (service != null)
            {
                searchHits = service.searchHits;
            }

            return searchHits;
        }

        public OperationState State { get; set; }
        /// <summary>
        /// Runs on the thread pool and the returned Task is discarded, so no caller waits on it or
        /// sees its result. The connection status is only logged, and exceptions inside the body
        /// are caught and logged.
        /// </summary>
        private void InitializeUncConnection()
        {
            Task.Run(() =>
            {
                string methodName = "CVWebSvc::InitializeUncConnection";
                bool isConnected = false;
                // Uses the shared Logger instance.
                EvDebugDM2Wrapper logger = Logger.instance();

                try
                {
                    logger.DebugLvl(methodName, 1, "Start opening connection to Cache location");
                    isConnected = pelvevel.utils.WebUtilities.InitializeUncConnection();
                    logger.DebugLvl(methodName, 1, "End opening connection to Cache location. Open status: [{0}]",
                        (isConnected) ? "Connected" : "Connection is not available" );
                }
                catch (Exception e)
                {
                    logger.DebugLvl(methodName, 1,
                    "Exception: ", e.Message, e.StackTrace);
                }
                return;
            }
            );

        }

    }
}
