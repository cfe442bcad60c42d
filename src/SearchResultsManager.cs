using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DM2ContentIndexingDataContract;
using CVInfoMgmtService;
using Utils = SysaVan.Utils;
/// <summary>
/// Set of Classes and Interfaces representing the Search api. 
/// </summary>
namespace SysaVan
{
    /// <summary>
    /// All Search logic, preparing search, querying for Result pages will be handled by Objects instantiated from this class
    /// </summary>
    class SearchResultsManager
    {
        /// <summary>
        /// Possible Search modes that are used by this library
        /// </summary>
        private enum SearchMode
        {
            /// <summary>
            /// keyword has the value 0, so it is also the mode that eSearchMode keeps when
            /// DetermineSearchMode finds none of the four inputs set, because an enum field starts
            /// at its zero value.
            /// </summary>
            keyword = 0,
            inputXML,
            rawFQL,
            xmlString
        }

        /// <summary>
        /// Holds Value indicating the type of search
        /// </summary>
        SearchMode eSearchMode;

        /// <summary>
        /// Delegate Descriptor
        /// </summary>
        private delegate bool SearchPreparationDelegate();
        /// <summary>
        /// Table of Search Mode mapped to their respective Search Preparation Function
        /// </summary>
        Dictionary<SearchMode, SearchPreparationDelegate> searchPreparationDictionary;

        /// <summary>
        /// Nofity the Subscribers of Result Page fetch 
        /// </summary>
        Utils.ResultPageFetchNotification ResPageNotfnPublisher;

        /// <summary>
        /// Set to true when a search or page fetch succeeds and cleared at the start of every
        /// SearchNextPage, so IsThisLastPage answers false while the latest fetch has failed or is
        /// in progress.
        /// </summary>
        bool searchStatus;
        /// <summary>
        /// Starts at Constants.DEFAULT_PAGE_SIZE; the XML preparation path raises it to 1000 when
        /// it is smaller. It sets the page size in the request built from keywords, the divisor for
        /// the page count in PerformSearch, and both the offset stride and the requested size in
        /// GetNextPage.
        /// </summary>
        int pageSize;
        /// <summary>
        /// Zero-based page index of the StartOffset found in a parsed XML query, computed in
        /// prepareSearchFromXMLQuery; it stays 0 in the keyword and raw FQL modes.
        /// </summary>
        int startPage;
        /// <summary>
        /// Total number of pages computed by PerformSearch from the total hits; IsThisLastPage
        /// compares currentPageNum with it.
        /// </summary>
        int lastPage;
        /// <summary>
        /// Total hits reported by the latest PerformSearch, or 0 when the response carries no
        /// processing information; NumResults returns it.
        /// </summary>
        int resultCount;
        /// <summary>
        /// keyword, xmlfile, rawFQLFile and m_searchRequestStr are read from the parameters in the
        /// constructor, and DetermineSearchMode picks the mode from the first non-empty one in its
        /// precedence order.
        /// </summary>
        string keyword;
        string xmlfile;
        string rawFQLFile;
        /// <summary>
        /// The request XML sent by PerformSearch and reused by SearchNextPage,
        /// AddAllItemsToRestoreBin and SubmitToLH. It holds the XML string parameter, the text of
        /// the input XML file after PrepareSearchFromInputXML, or the request that
        /// PopulateSearchCriteria builds from the keywords.
        /// </summary>
        string m_searchRequestStr;
        string rawFQLString;

        /// <summary>
        /// Query structure filled during preparation: the keyword and raw FQL paths add the
        /// common-fields and app-type nodes to it, while the XML paths parse the whole query into
        /// it.
        /// </summary>
        DM2WebLib.Query_XML_Classes.DM2Search searchCriteria;
        /// <summary>
        /// Created by CreateSearchObject; PerformSearch stores the total hits in it and derives the
        /// page count from that value, and populateRestoreBinItem writes nothing while it is null.
        /// </summary>
        DM2WebLib.Result_XML_Classes.ProccessingInformation piNode;
       
        
        /// <summary>
        /// Example: with a BasePort of 8400 the search server port is 8400 + 2100 = 10500.
        /// </summary>
        const int SearchPortOffset = 2100; // Based on the Rule that Search server port will be base + 2100
        /// <summary>
        /// Number of pages fetched so far. PerformSearch adds 1 when the search has at least one
        /// page, and each successful SearchNextPage adds 1; a failed fetch leaves it unchanged.
        /// </summary>
        int currentPageNum;
        int totalNumOfPages;
        /// <summary>
        /// Result offset of the page most recently requested by GetNextPage.
        /// </summary>
        int currentOffset;
        
        /// <summary>
        /// Identifier of the prepared query: the GUID of the basic options in the keyword and raw
        /// FQL paths, or a new GUID written into the parsed XML's common fields in the XML paths.
        /// </summary>
        string queryID;
      
        /// <summary>
        /// CreateSearchObject builds searchFactory and takes searchServiceInst from it;
        /// searchResponse holds the decoded response of the latest search or page fetch and is
        /// replaced on each one.
        /// </summary>
        ICVSearchSvc searchServiceInst;
        CVSearchServiceFactory searchFactory; 
        CVSearchResp searchResponse;

        /// <summary>
        /// Job parameters given to the constructor. prepareSearchFromXMLQuery reads its XMLString,
        /// which PrepareSearchFromInputXML overwrites with the file text before calling it.
        /// </summary>
        private CVSearchAndDBParams m_Params;
        /// <summary>
        /// GUID of the result-set container. It starts as null, is filled by getResultSetID, and is
        /// set to an empty string when creating the container fails, which makes the next
        /// getResultSetID call try the lookup again.
        /// </summary>
        private string m_resultSetID;

        DM2WebLib.EvDebugDM2Wrapper debug;
        /// <summary>
        /// Legal hold rows loaded by whichever of GetCompliancePolicyId or GetBackupSetId runs
        /// first, filtered by the name given then; later calls search the same rows even for a
        /// different name.
        /// </summary>
        System.Data.DataTable legalHoldDT;
        System.Data.DataTable tagTable;
        /// <summary>
        /// Cache from tag GUID to tag name, filled by GetTagName; tagTable keeps the rows of its
        /// latest database lookup.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> tagDict;

        /// <summary>
        /// Initializes a Search Manager.
        /// Saves Values from the Input Params.
        /// </summary>
        public SearchResultsManager(CVSearchAndDBParams p_Params)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            debug = new DM2WebLib.EvDebugDM2Wrapper();
            m_Params = p_Params;
            
            try
            {
                // Paging state starts at zero, and PerformSearch fills lastPage and resultCount
                // once a search succeeds.
                startPage =  0;
                lastPage = 0;
                resultCount = 0;
                xmlfile = m_Params.XMLInputFile;
                keyword = m_Params.Keywords;
                rawFQLFile = m_Params.RawFQLInputFile;
                m_searchRequestStr = m_Params.XMLString;
                rawFQLString = m_Params.RawFQLString;

                // The mode has to be chosen after the four inputs above are read, since
                // DetermineSearchMode looks at those fields and not at m_Params.
                DetermineSearchMode();
                pageSize = Constants.DEFAULT_PAGE_SIZE;
                searchStatus = false;
                searchCriteria = new DM2WebLib.Query_XML_Classes.DM2Search();
                totalNumOfPages = 0;
                currentPageNum = 0;
                currentOffset = 0;
                m_resultSetID = null;
                // The dictionary is filled once per instance with one preparation delegate per
                // mode, which PrepareForSearch looks up. A second call on the same instance would
                // throw, because Dictionary.Add rejects a key that is already present.
                PopulateSearchPrepDictionary();
            }
            catch (Exception ex)
            {
                // Any failure above is logged with the job ID and rethrown as a general exception
                // with a fixed message, so a caller sees only that initialization failed.
                Logger.instance().DebugLvl(DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName(), 1, (ulong)m_Params.JobID, ex.Message);
                throw new Exception(" SearchResultsManager Initialization Failed ");
            }
        }

        /// <summary>
        /// Must run before PerformSearch and GetNextPage: both call processMessage on
        /// searchServiceInst, and PerformSearch writes the total hits into piNode. Calling it again
        /// replaces both objects and discards the stored hit count.
        /// </summary>
        public void CreateSearchObject()
        {
            searchFactory = new CVSearchServiceFactory();
            searchServiceInst = searchFactory.searchServiceInstance();
            piNode = new DM2WebLib.Result_XML_Classes.ProccessingInformation();
        }
        /// <summary>
        /// Total Number of Hits in reply to the Search Request
        /// </summary>
        public int NumResults 
        { 
            get 
            {
                // Holds 0 until PerformSearch succeeds; after that it is the total hit count from
                // the latest search response.
                return resultCount;
            }
        }

       
        #region Backup functions

       
        /// <summary>
        /// Gets the address of the search server, either from the configured fast server
        /// or from the base port of the given host.
        /// </summary>
        private string getQueryServerURL()
        {
            string queryServerURL = "";
            try 
            {
                if (m_Params.FastServer == null || m_Params.FastServer.Length == 0)
                {
                    queryServerURL = Utils.getFastServer();
                } 
                else
                {
                    StringBuilder sb = new StringBuilder();
                    string url = "http://{0}:{1}";
                    int port = m_Params.BasePort + SearchPortOffset;
                    string hostName = m_Params.FastServer;
                    if (string.IsNullOrEmpty(hostName))
                    {
                        hostName = "localhost"; // can support 127.0.0.1 also and ::1 for IPv6
                    }
                    sb.AppendFormat(url, hostName, port);
                    queryServerURL = sb.ToString();

                }
                return queryServerURL;
            }
            catch (Exception)
            {
            }
            // Any exception while building the address is swallowed, and an empty string is
            // returned instead of an address.
            return "";
        }


        #endregion
 
   
        #region Query Preparation Functions
        /// <summary>
        /// Will prepare search from raw fql. 
        /// will read raw fql and populate some basic options for fast to query.
        /// </summary>
        private bool PrepareSearchFromRawFQL()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool isRawFQLParsable = false;
            StringBuilder errorMessage = new StringBuilder();
            errorMessage.AppendFormat(" Preparing Search from RawFQLFile:[{0}] ", m_Params.RawFQLInputFile);
            Logger.instance().DebugLvl(functionName, 3, (ulong)m_Params.JobID, errorMessage.ToString());
            BasicSearchOptions basicSearchCriteria = new BasicSearchOptions();

            // Populate Basic Options like searchkeyword(which would be RawFQL in this case)
            // Common Opts Object etc.
            PopulateBasicSearchOptions(basicSearchCriteria);
            // check the Searh Options, applies to Passtrough or RawFQL
            if (!SetRawFQLQuerySearchOptions(basicSearchCriteria))
            {
                // A missing, empty or unreadable raw FQL file ends preparation with false before
                // anything is added to searchCriteria or to the request string.
                return isRawFQLParsable;
            }
            // Copies the options, now carrying the raw FQL, into the common-fields node and builds
            // the app-type nodes; PopulateSearchCriteria then adds those nodes and builds the
            // request from the raw FQL text.
            PopulateBasicOptions(basicSearchCriteria);
            isRawFQLParsable = PopulateSearchCriteria(basicSearchCriteria);
            return isRawFQLParsable;
        }


        /// <summary>
        /// Will prepare search from keywords. The nodes will be populated by user call or 
        /// based on the setting of default.
        /// </summary>
        /// <returns>true if searchcriteria is prepared successfully; false otherwise</returns>
        private bool PrepareSearchFromKeyword()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool isRawFQLParsable = false;
            StringBuilder errorMessage = new StringBuilder();
            errorMessage.AppendFormat("Preparing Search from Keyword:[{0}]", m_Params.Keywords);
            Logger.instance().DebugLvl(functionName, 3,(ulong) m_Params.JobID, errorMessage.ToString());
            BasicSearchOptions basicSearchCriteria = new BasicSearchOptions();

            // Populate Basic Options like keyword
            // Common Opts Object etc.
            PopulateBasicSearchOptions(basicSearchCriteria);
           
            // Same sequence as the raw FQL path without the file step, so the request keyword is
            // m_Params.Keywords and IsRawQuery stays false.
            PopulateBasicOptions(basicSearchCriteria);
            isRawFQLParsable = PopulateSearchCriteria(basicSearchCriteria);
            // The outcome of preparation is logged at level 3 together with the job ID before it
            // is returned.
            Logger.instance().DebugLvl(functionName, 3, (ulong)m_Params.JobID, 
                "Preparing Search from Keyword ", isRawFQLParsable);
            return isRawFQLParsable;
        }

        /// <summary>
        /// Populate the search criteria data after all the basic nodes are populated.
        /// </summary>
        /// <param name="basicSearchCriteria"></param>
        /// <returns>true if serach criteria is populated, false otherwise</returns>
        private bool PopulateSearchCriteria(BasicSearchOptions basicSearchCriteria)
        {
            bool searchCriteriaPopulated = false;
            // populate search cirteria
            if (basicSearchCriteria != null && basicSearchCriteria.fields != null)
            {

                // Returns false, leaving searchCriteria unchanged, when the options or their
                // fields node are null; otherwise the common fields go in first, then the advanced
                // app-type node and the admin node when each is present.
                searchCriteria.AddQueryStructure(basicSearchCriteria.fields);
                // The query ID is the GUID that PopulateBasicSearchOptions created for these
                // options, turned into its string form.
                queryID = basicSearchCriteria.QueryId.ToString();
                // AddStructure may have failed to add appType but ignore
                if (basicSearchCriteria.apptypeAdv != null)
                {
                    searchCriteria.AddQueryStructure(basicSearchCriteria.apptypeAdv);
                }
                // add Admin comp
                if (basicSearchCriteria.commonFieldAdminComp != null)
                {
                    searchCriteria.AddQueryStructure(basicSearchCriteria.commonFieldAdminComp);
                }
                // Without an XML request the prepared keywords (the raw FQL in that mode) are sent.
                if (string.IsNullOrEmpty(m_searchRequestStr))
                {
                    // The built request starts at offset 0 with the current pageSize and carries
                    // the prepared keywords; SearchNextPage later rewrites the offset and page
                    // size for each page.
                    SearchRequest searchReq = new SearchRequest();
                    searchReq.searchReq90 = new CVSearchReq();
                    searchReq.searchReq90.advSearchGrp = new AdvSearchGrp();
                    searchReq.searchReq90.advSearchGrp.cvSearchKeyword = new CVSearchKeyword();
                    searchReq.searchReq90.advSearchGrp.cvSearchKeyword.keyword = basicSearchCriteria.KeyWords;
                    searchReq.searchReq90.searchProcessingInfo = new SearchProcessingInfo();
                    searchReq.searchReq90.searchProcessingInfo.resultOffset = 0;
                    searchReq.searchReq90.searchProcessingInfo.pageSize = (uint)pageSize;
                    m_searchRequestStr = XmlManagedMsg.XMLEncoder.encode(searchReq);
                }
                // Success depends only on the fields node being present, not on whether the
                // optional app-type or admin nodes were added.
                searchCriteriaPopulated = true;
            }
            return searchCriteriaPopulated;
        }

        /// <summary>
        /// Based on the XMLQuery or Input XML, there are some properties of the query that we would need to check
        /// to see if we can perform search based on the Query passed in. To achieve this,
        /// we must read and then populate certain values from the XMLQuery. The XML is stored in a string, or a file.
        /// Checks for Start offset, PageSize and QueryId.
        /// <b> No calls to Stored procedures made here </b> 
        /// </summary>
        /// <returns>true- if Query can be query fast; false - otherwise</returns>
        private bool prepareSearchFromXMLQuery()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool parseSuccess = false;

            StringBuilder errMsg = null;
            // Reads m_Params.XMLString rather than m_searchRequestStr; PrepareSearchFromInputXML
            // relies on this by writing the file text into m_Params.XMLString before calling this
            // method.
            string xmlsearchQuery = m_Params.XMLString;
            try
            {
                // An empty XML string or a null searchCriteria leaves parseSuccess false, so
                // preparation fails without a log entry.
                if (!string.IsNullOrEmpty(xmlsearchQuery) && searchCriteria != null)
                {
                    // we will get the dm2search to read, populate and validate our query and get the
                    // hand of the parsed query
                    parseSuccess = searchCriteria.ParseXML(xmlsearchQuery);
                    if (parseSuccess)
                    {
                        
                        // our query can be FASTed. now get some imp nodes.
                        // We will need to change some values before submitting the Query
                        DM2WebLib.Query_XML_Classes.CommonFields fieldsNode 
                            = GetNode(searchCriteria.NodeCollection, typeof(DM2WebLib.Query_XML_Classes.CommonFields)) 
                                as DM2WebLib.Query_XML_Classes.CommonFields;
                        // we assume that the search criteria object will be valid for the life of the object.
                        fieldsNode.QueryId = System.Guid.NewGuid().ToString();
                        fieldsNode.PageSize = (ulong)pageSize;
                        // queryID mirrors the fresh GUID just written into the parsed common
                        // fields, so each run of the query gets its own ID.
                        queryID = fieldsNode.QueryId;
                        // check if max page size is beyond supported request.
                        if (pageSize < 1000)
                        {
                            // Example: a page size of 500 becomes 1000 here; with a StartOffset of
                            // 2500 the start page is then 2500 / 1000 = 2, since integer division
                            // drops the remainder.
                            pageSize = 1000;
                        }
                        startPage = (int)fieldsNode.StartOffset / pageSize;
                    }
                    else
                    {
                        // A query that does not parse is logged in full together with the job ID,
                        // and false is returned.
                        Logger.instance().DebugLvl(functionName, 1, (ulong)m_Params.JobID, 
                            "XML Parsing Failed: Invalid XML [{0}]", xmlsearchQuery);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their message and not rethrown; the method returns
                // whatever value parseSuccess held when the exception was thrown.
                errMsg = new StringBuilder();
                errMsg.AppendFormat("Preparing Search from XML string failed due to [{0}].", ex.Message);

                Logger.instance().DebugLvl(functionName, 1, (ulong)m_Params.JobID, errMsg.ToString());
                errMsg = null;
            }
            return parseSuccess;
        }

        /// <summary>
        /// Prepares to submit a Basic Simple Query Request ( i.e. from XML file ) 
        /// </summary>
        /// <returns>returns true if succesful</returns>
        private bool PrepareSearchFromInputXML()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool isXMLFilePassed = false;
            StringBuilder errorMessage = new StringBuilder();
            errorMessage.AppendFormat(" Preparing Search from InputXML:[{0}] ", m_Params.XMLInputFile);
            Logger.instance().DebugLvl(functionName, 3, (ulong)m_Params.JobID, errorMessage.ToString());

            try
            {
                errorMessage = null;
                string xmlBuff = "";
                // A missing file is logged and gives false; File.Exists also answers false for a
                // null or empty path, so an unset path takes the same branch.
                if (System.IO.File.Exists(xmlfile))
                {
                    // ReadAllText loads the whole file into memory; a read error goes to the catch
                    // below, which logs it and leaves the result false.
                    xmlBuff = System.IO.File.ReadAllText(xmlfile);
                }
                else
                {
                    errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(" InputXML:[{0}] doesn't exist ", xmlfile);
                    Logger.instance().DebugLvl(functionName, 1, (ulong)m_Params.JobID, errorMessage.ToString());
                    errorMessage = null;
                    return isXMLFilePassed ;
                }

                errorMessage = new StringBuilder();
                // The full XML text read from the file is logged at level 3 before it is used.
                errorMessage.AppendFormat(" XML String was - [{0}]", xmlBuff);
                Logger.instance().DebugLvl(functionName, 3, (ulong)m_Params.JobID, errorMessage.ToString());
                errorMessage = null;

                // Copy the XML file contents into the search string and the request to send
                m_Params.XMLString = xmlBuff;
                m_searchRequestStr = xmlBuff;
                // Once the XMLString has been Populated we can call Prepare Search from XML string
                isXMLFilePassed = prepareSearchFromXMLQuery();
            }
            catch (Exception ex)
            {
                errorMessage = new StringBuilder();
                errorMessage.AppendFormat("Preparing Search from XML File failed due to [{0}].", ex.Message);
                Logger.instance().DebugLvl(functionName, 1, (ulong)m_Params.JobID, errorMessage.ToString());
                errorMessage = null;
            }
            return isXMLFilePassed;
        }
        

        /// <summary>
        /// Indexed to the Appropriate search preparation method
        /// </summary>
        /// <returns>returns true if succesful</returns>
        private bool PrepareForSearch()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool areWePreparedForSearch = false;

            Logger.instance().DebugLvl(functionName,2,(ulong)m_Params.JobID, 
                "Determining Search Mode and Preparing for Search");
            // Without the dictionary no preparation method can be found, so the search is reported
            // as not prepared.
            if (searchPreparationDictionary == null)
            {
                Logger.instance().DebugLvl(functionName, 2, "No searchPrepDictionary set");
                return areWePreparedForSearch;
            }
            // Runs the delegate mapped to eSearchMode, for example PrepareSearchFromKeyword in
            // keyword mode; all four modes are registered in the constructor, so the indexer finds
            // an entry.
            areWePreparedForSearch = searchPreparationDictionary[this.eSearchMode]();
            return areWePreparedForSearch;
        }

        #endregion

        /// <summary>
        /// Search is performed using StartSearchReq. Also <b>SearchResponse Object is</b> populated
        /// </summary>
        /// <returns>true if the search was succesfully initiated, false otherwise</returns>
        public bool PerformSearch()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool searchPerformed = false;
            // Nothing is sent when preparation fails; the method then returns false and leaves
            // searchStatus and the paging state as they were.
            if (PrepareForSearch() == true)
            {              
                // form search request and add to the container
                //    Form a generic holder
                GenericReq genericReqObject = new GenericReq();
                SearchRequest searchReq = new SearchRequest();
                // The request that is sent comes from m_searchRequestStr: the XML string, the input
                // file's XML, or the request that the preparation built from the keywords.
                if (XmlManagedMsg.XMLDecoder.ReadXml(m_searchRequestStr, searchReq) == null)
                {
                    // A request that cannot be decoded is logged in full and the search is
                    // reported as not performed.
                    Logger.instance().DebugLvl(functionName, 1, "Failed to unserizlize the search request [{0}]", m_searchRequestStr);
                    searchPerformed = false;
                    return searchPerformed;
                }

                // Only the inner searchReq90 part is re-encoded and sent, as the payload of a
                // generic request; the encoded request is logged at level 1.
                String searchRequestStr = XmlManagedMsg.XMLEncoder.encode(searchReq.searchReq90);
                Logger.instance().DebugLvl(functionName, 1, "New search request is [{0}]", searchRequestStr);

                // The generic wrapper names the message Search.Search with version 9.0 and carries
                // a fixed token string; SearchNextPage builds the same wrapper for later pages.
                genericReqObject.messageName = "Search.Search";
                genericReqObject.ver = "9.0";
                genericReqObject.genericReqObject = searchRequestStr;
                genericReqObject.token = "SEARCH_SERVICE_TOKEN_PLACEHOLDER";

                String genericReq = XmlManagedMsg.XMLEncoder.encode(genericReqObject);
                // processMessage takes and returns XML strings; the reply is decoded into a
                // generic response whose genericRespObject holds the search response XML.
                string genericRespStr = searchServiceInst.processMessage(genericReq);
                GenericResp genericResponse = new GenericResp();
                // errList is given an empty, non-null starting value so the Count check below has
                // a list to read.
                genericResponse.errList = new List<DM2ContentIndexingDataContract.Error>();
                XmlManagedMsg.XMLDecoder.ReadXml(genericRespStr, genericResponse);
                // Errors in the generic response, or in the search response decoded from it, make
                // the search fail; each error message is logged.
                if (genericResponse.errList.Count > 0)
                {
                    Logger.instance().DebugLvl(functionName, 1, "Search failed. Error reported in the Generic Response");
                    for (int i = 0; i < genericResponse.errList.Count; i++)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Error [{0}]", genericResponse.errList[i].errLogMessage);
                    }
                    searchPerformed = false;
                }
                else
                {
                    searchResponse = new CVSearchResp();
                    XmlManagedMsg.XMLDecoder.ReadXml(genericResponse.genericRespObject, searchResponse);
                    if (searchResponse.errList != null && searchResponse.errList.Count > 0)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Search failed. Error reported in the Search Response");
                        for (int i = 0; i < searchResponse.errList.Count; i++)
                        {
                            Logger.instance().DebugLvl(functionName, 1, "Error [{0}]", searchResponse.errList[i].errLogMessage);
                        }
                        searchPerformed = false;
                    }
                    else
                    {
                        if (searchResponse.proccessingInfo == null)
                        {
                            // A response without processing information counts as zero hits in
                            // resultCount, and piNode is left as it was.
                            resultCount = 0;
                        }
                        else
                        {
                            resultCount = (int)searchResponse.proccessingInfo.totalHits;
                            piNode.TotalHits = (ulong)searchResponse.proccessingInfo.totalHits;
                        }
                        searchPerformed = true;
                        searchStatus = true;
                        StringBuilder tResultsMsg = new StringBuilder();
                        tResultsMsg.AppendFormat(" Search Resulted in \"{0}\" Hits ", resultCount.ToString());
                        Logger.instance().DebugLvl(functionName, 1, tResultsMsg.ToString());
                        tResultsMsg = null;
                        // We know that our page size is at least set to 1000
                        // The page count comes from piNode.TotalHits, set from the response's
                        // totalHits with resultCount above. Worked example: 2500 hits with a page
                        // size of 1000 give 2 whole pages and a remainder of 500, so the count is
                        // rounded up to 3.
                        ulong remainingHits = ( piNode.TotalHits % (ulong)pageSize);
                        ulong fullPages = (piNode.TotalHits / (ulong)pageSize);

                        // Example: exactly 3000 hits with a page size of 1000 leave no remainder
                        // and give 3 pages; 0 hits give 0 pages.
                        if (remainingHits == 0)
                        {
                            totalNumOfPages = (int)fullPages;
                        }
                        else
                        {
                            totalNumOfPages = (int)(fullPages + 1);
                        }
                        // lastPage is the value IsThisLastPage compares the page counter against.
                        lastPage = totalNumOfPages;
                        if (totalNumOfPages > 0)
                        {
                            // The first page counts as fetched only when there is at least one
                            // page, so with 0 hits currentPageNum stays 0, equal to lastPage.
                            currentPageNum++;
                            searchStatus = true;
                        }
                    }
                }
            }
            return searchPerformed;
        }


        /// <summary>
        /// Requests the next conventional result page from the search service.
        /// </summary>
        /// <param name="offset">the new result offset</param>
        /// <param name="pagesizereq">the page size to request</param>
        /// <returns>true if next search was succesful</returns>
        private bool SearchNextPage( UInt64 offset, Int32 pagesizereq)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool nextSearchSuccess = false;
            searchStatus = false; // make sure the previous view is not used.
            
            //create search request object 
            SearchRequest searchReq = new SearchRequest();

            //parse the requested query string in order to populate the searchReq
            XmlManagedMsg.XMLDecoder.ReadXml(m_searchRequestStr, searchReq);
            // The saved request is decoded afresh for every page, so each call starts from the
            // prepared request and changes only the offset and the page size; nothing from the
            // previous page carries over.
            CVSearchReq serReq = searchReq.searchReq90;

            //replace the requested query string result offset with the latest one
            serReq.searchProcessingInfo.resultOffset = (long)offset;

            //pageSize is already replaced with the latest one
            serReq.searchProcessingInfo.pageSize = (uint)pagesizereq;

            //form search request and add to the container
            String searchRequestStr = XmlManagedMsg.XMLEncoder.encode(serReq);

            //    Form a generic holder
            GenericReq genericReqObject = new GenericReq();
            // The wrapper is built the same way as in PerformSearch: message Search.Search,
            // version 9.0 and the same fixed token string.
            genericReqObject.messageName = "Search.Search";
            genericReqObject.ver = "9.0";
            genericReqObject.genericReqObject = searchRequestStr;
            genericReqObject.token = "SEARCH_SERVICE_TOKEN_PLACEHOLDER";

            String genericReq = XmlManagedMsg.XMLEncoder.encode(genericReqObject);
            string genericRespStr = searchServiceInst.processMessage(genericReq);

            GenericResp genericResponse = new GenericResp();
            XmlManagedMsg.XMLDecoder.ReadXml(genericRespStr, genericResponse);
            if (genericResponse.errList.Count > 0)
            {
                Logger.instance().DebugLvl(functionName, 1, "Search failed. Error reported in the Generic Response");
                for (int i = 0; i < genericResponse.errList.Count; i++)
                {
                    Logger.instance().DebugLvl(functionName, 1, "Error [{0}]", genericResponse.errList[i].errLogMessage);
                }
                nextSearchSuccess = false;
            }
            else
            {
                // The decoded response replaces the one kept from the previous search or page.
                searchResponse = new CVSearchResp();
                XmlManagedMsg.XMLDecoder.ReadXml(genericResponse.genericRespObject, searchResponse);
                if (searchResponse.errList.Count > 0)
                {
                    Logger.instance().DebugLvl(functionName, 1, "Search failed. Error reported in the Search Response");
                    for (int i = 0; i < searchResponse.errList.Count; i++)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Error [{0}]", searchResponse.errList[i].errLogMessage);
                    }
                    nextSearchSuccess = false;
                }
                else
                {                  
                    searchStatus = true;
                    nextSearchSuccess = true;
                    // Only a successful fetch moves the page counter that GetNextPage and
                    // IsThisLastPage use.
                    currentPageNum++;
                }
            }
            return nextSearchSuccess;
        }


        /// <summary>
        /// Checks to see if a Respages is empty. 
        /// Note that you must call this function ONLY after checking IsLastPage or IsFisrtImte
        /// There are 2 cases where its true:
        /// 1. There was no result items in the result page, PI Node is filled
        /// 2. There was only one page, PI Node is NOT filled.
        /// </summary>
        /// <param name="resultPage">the respage to be checked.</param>
        public static bool IsEmptyResultPage(DM2WebLib.IdmResultSetBase resultPage)
        {
            // A page counts as empty unless it has a ResultItems node whose ResultItem list holds
            // at least one entry; a missing node or an empty list both give true. Nodes are looked
            // up by the full type name string.
            bool isEmptyResultPage = true;
            DM2WebLib.Result_XML_Classes.ResultItems items =
                (DM2WebLib.Result_XML_Classes.ResultItems)resultPage.GetNode(
                typeof(DM2WebLib.Result_XML_Classes.ResultItems).ToString());
            DM2WebLib.IdmResultSetBase[] itemList = null;
            if (items != null)
            {
                itemList = items.GetNodeList(typeof(DM2WebLib.Result_XML_Classes.ResultItem).ToString());
                if (itemList != null && itemList.Length > 0)
                {
                    // operation succeeded.
                    isEmptyResultPage = false;
                }
            }         
            return isEmptyResultPage;
        }

        /// <summary>
        /// Submits the items of the result set to the scheduler, for a restore,
        /// a legal hold or an ERM push depending on the parameters.
        /// </summary>
        public bool submitQuickViewOfResults()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();


            // getResultSetID finds the container named by ResultSetName or creates it, so this
            // check can create a container; null means that neither the lookup nor the creation
            // produced one.
            if (this.getResultSetID() == null)
            {
                Logger.instance().DebugLvl(functionName, 1, "No result set ID.");
                return false;
            }

            // LHJobId starts at 0 and JobID at the job's own ID; both are passed by reference
            // through RestoreItems to the scheduler call.
            int LHJobId = 0;
            int JobID = m_Params.JobID;
            // Legal hold takes precedence over ERM: with DoLegalHold set every item is sent
            // whatever the ERM information is; a non-empty ERM connector string also sends every
            // item; otherwise only items whose status is neither restored nor partially restored
            // are sent.
            if (m_Params.DoLegalHold == true)
            {
                return RestoreItems(false, false, true, ref JobID, ref LHJobId, null, false);
            }
            else if (m_Params.ERMConnectorInformation != null && m_Params.ERMConnectorInformation.Length > 0)
            {
                return RestoreItems(false, false, false, ref JobID, ref LHJobId, null, true);
            }
            else
            {
                return RestoreItems(false, false, false, ref JobID, ref LHJobId, null, false);
            }
        }


        /// <summary>
        /// Requests the next result page from the search service.
        /// </summary>
        /// <returns>true if the request is was successful</returns>
        public bool GetNextPage( )
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            // Offsets count from 0, so the next offset is the number of items in the pages already
            // fetched. After the first page, currentPageNum is 1, so the offset is 1 * 1000 = 1000.
            // currentPageNum only goes up when a fetch succeeds, so a failed fetch asks for the same
            // offset again.
            currentOffset = (currentPageNum * pageSize); // to start fetching items from the next page
            // Each later page reuses pageSize both as the stride of the offset and as the page
            // size requested.
            return SearchNextPage((ulong)currentOffset, pageSize);         
        }

        /// <summary>
        /// Checks to see if the result page returned is the Final Result Page.
        /// 
        /// </summary>
        /// <returns>true if the Result Page queried is the last, false if more result pages available</returns>
        public bool IsThisLastPage()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();

            // After a failed fetch the answer is false, so a loop that stops on this method alone
            // keeps going; the fetch result also needs checking.
            if (!searchStatus)
            {
                Logger.instance().DebugLvl(functionName, 1, "Previous search had failed.");
                return false;
            }

            // Example: 2500 hits give lastPage 3. PerformSearch leaves currentPageNum at 1, and
            // two successful GetNextPage calls bring it to 3, when this returns true. With 0 hits
            // both values are 0, so it is true right after the search.
            return currentPageNum == lastPage;
        }
        #region Notification Registration and Fire

        /// <summary>
        /// Subscribers can register themselves for Result Page Notification
        /// </summary>
        /// <param name="resPageNotfcn"></param>
        public void RegisterForResultPageNotification(Utils.ResultPageFetchNotification resPageNotfcn)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            StringBuilder message = new StringBuilder();
            message.AppendFormat(" Registering For Result Page Notification using {0}", resPageNotfcn.Method.Name);
            Logger.instance().DebugLvl(functionName, 3, message.ToString());
            message = null;
            // A null handler is not added; a second handler is combined into the multicast
            // delegate, so each fetch calls every registered handler in the order they were
            // registered.
            if (resPageNotfcn != null)
            {
                if (ResPageNotfnPublisher == null)
                {
                    ResPageNotfnPublisher = resPageNotfcn;
                }
                else
                {
                    ResPageNotfnPublisher += resPageNotfcn;
                }
            }
        }

        /// <summary>
        /// Subscribers can unregister themselves from Result Page Notification
        /// </summary>
        /// <param name="resPageNotfcn"></param>
        public void UnregisterForResultPageNotification(Utils.ResultPageFetchNotification resPageNotfcn)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            StringBuilder message = new StringBuilder();
            message.AppendFormat(" UnRegistering {0}From Result Page Notification ", resPageNotfcn.Method.Name);
            Logger.instance().DebugLvl(functionName, 3, message.ToString());
            message = null;
            if (ResPageNotfnPublisher != null)
            {
                // Removing a handler that was never registered leaves the delegate unchanged;
                // removing the last one leaves it null, which OnResultPageFetch checks for.
                ResPageNotfnPublisher -= resPageNotfcn;
            }
        }

        /// <summary>
        /// Notifies subscribers when a Result Page is fetched from fast server
        /// </summary>
        /// <param name="currResultPage"></param>
        /// <param name="bIsLastPage"></param>
        private void OnResultPageFetch(DM2WebLib.IdmResultSetBase currResultPage, bool bIsLastPage)
        {
            // Checked for null because invoking a delegate that has no subscribers would throw;
            // each handler receives the page and whether it is the last one.
            if (ResPageNotfnPublisher != null)
            {
                ResPageNotfnPublisher(currResultPage, bIsLastPage);
            }
        }

        #endregion

        #region Privates
        private void DetermineSearchMode()
        {
            // This is to make sure that a Query is initiated by the right set of parameters.
            // DM2WebLog will always ensure that only one of these parameters are set.
            // Precedence Search String > XML File > Keyword > RawFQL
            if (!string.IsNullOrEmpty(m_searchRequestStr))
            {
                // Example: with both an XML string and keywords set the mode is xmlString and the
                // keywords are not used; with only a keyword and a raw FQL file the mode is
                // keyword.
                eSearchMode = SearchMode.xmlString;
            }
            else if (!string.IsNullOrEmpty(xmlfile))
            {
                eSearchMode = SearchMode.inputXML;
            }
            else if (!string.IsNullOrEmpty(keyword))
            {
                eSearchMode = SearchMode.keyword;
            }
            else if (!string.IsNullOrEmpty(rawFQLFile))
            {
                eSearchMode = SearchMode.rawFQL;
            }
        }

        /// <summary>
        /// Populates a Hash Table for Search Preparation based on the Search Mode.
        /// </summary>
        private void PopulateSearchPrepDictionary()
        {
            if (searchPreparationDictionary == null)
            {
                searchPreparationDictionary = new Dictionary<SearchMode, SearchPreparationDelegate>();
            }
            // Each mode gets one entry; the xmlString mode maps to prepareSearchFromXMLQuery,
            // which the inputXML path also calls once it has loaded the file.
            searchPreparationDictionary.Add(SearchMode.keyword, new SearchPreparationDelegate(PrepareSearchFromKeyword));
            searchPreparationDictionary.Add(SearchMode.inputXML, new SearchPreparationDelegate(PrepareSearchFromInputXML));
            searchPreparationDictionary.Add(SearchMode.rawFQL, new SearchPreparationDelegate(PrepareSearchFromRawFQL));
            searchPreparationDictionary.Add(SearchMode.xmlString, new SearchPreparationDelegate(prepareSearchFromXMLQuery));
        }

        /// <summary>
        /// Reads the raw FQL file into the keywords of the search options
        /// </summary>
        /// <param name="basicSearchCriteria"></param>
        /// <returns>true if the raw FQL could be read</returns>
        internal bool SetRawFQLQuerySearchOptions(BasicSearchOptions basicSearchCriteria)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool isRawFQLParsable = false;
            // IsRawQuery is set to true before the file is checked, so it stays true even when
            // this method returns false.
            basicSearchCriteria.IsRawQuery = true;
            // This local rawFQLFile hides the field of the same name and is read from m_Params
            // directly.
            string rawFQLFile = m_Params.RawFQLInputFile;
            try
            {
                // A null or empty path, or a file that does not exist, gives false with a log
                // entry.
                if (string.IsNullOrEmpty(rawFQLFile) || !System.IO.File.Exists(rawFQLFile))
                {
                    StringBuilder errorMessage = new StringBuilder();
                    errorMessage.AppendFormat("File:'{0}' could not be found/opened ", rawFQLFile);
                    Logger.instance().DebugLvl(functionName, 1, errorMessage.ToString());
                    errorMessage = null;
                    return isRawFQLParsable;
                }

                // File exists
                basicSearchCriteria.KeyWords = System.IO.File.ReadAllText(rawFQLFile);

                // A file with no text also gives false; a file holding only whitespace counts as
                // non-empty here, since IsNullOrEmpty does not trim.
                if (!string.IsNullOrEmpty(basicSearchCriteria.KeyWords))
                {
                    isRawFQLParsable = true;
                }
                else
                {
                    StringBuilder errorMessage = new StringBuilder();
                    errorMessage.AppendFormat(" File:'{0}' was empty ", rawFQLFile);
                    Logger.instance().DebugLvl(functionName, 1, errorMessage.ToString());
                    errorMessage = null;
                }
            }
            catch (Exception ex)
            {
                // Read errors are logged with the file name and message, and the method returns
                // false.
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendFormat(" File:{0} related Error. Error was:\n {1} ", rawFQLFile, ex.Message);
                Logger.instance().DebugLvl(functionName, 1, errorMessage.ToString());
                errorMessage = null;
            }
            return isRawFQLParsable;
        }

        /// <summary>
        /// Populates the basic tab of the Search Option object. I.e. BasicSearchOptions.fields
        /// </summary>
        /// <param name="basicOpt">a valid basicSearchOption object - which has atleast been initialized</param>
        internal bool PopulateBasicSearchOptions(BasicSearchOptions basicOpt)
        {
            bool populatedBasicSearchOpts = false;
            // Does nothing for a null object; otherwise it overwrites each option listed below, so
            // values set on the object before this call are lost.
            if (basicOpt != null)
            {
                // Declares whether this is a raw Query
                basicOpt.IsRawQuery              = false;
                //  Default value is FromWeb. This will be updated each time addmore is requested. 
                basicOpt.QuerySource             = DM2WebLib.FastRequestSource.FromWeb;
                // Each Query must have a unique identifier.
                basicOpt.QueryId                 = System.Guid.NewGuid();
                // We want CDSS to tell us which Node it wants to search
                basicOpt.SearchDataOn            = DM2WebLib.SearchDataResidingOn.None;
                basicOpt.StartOffset             = 0;// Its the start of offset of a multipage result. Usually starts from 0
                // PageSize here is a fixed 1000 and does not follow the pageSize field.
                basicOpt.PageSize                = 1000; // at least 1000 for optimization.
                basicOpt.MinumumFileSize         = 0;
                basicOpt.MaximumFileSize         = 1024 * 1024 * 1024; // max size allowed 1GB
                basicOpt.Query_Type              = DM2WebLib.QueryType.AndQuery;
                basicOpt.SearchHintIsRequired    = true; // We need to do some client filtering.
                basicOpt.SearchFiles             = true; // Allow serach on Files
                basicOpt.SearchEmails            = true; // Allow search on email. 
                // The security-filtering flag is OR-ed into fields.Options, so any bits already
                // set there are kept.
                basicOpt.fields.Options         |= (ulong)DM2WebLib.FastOption.ENABLE_LEGACY_DB_SECURITY_FILTERING; //client side filtering for some permissions flag within database
                // Keywords come from the parameters; the raw FQL path replaces them with the file
                // text afterwards.
                basicOpt.KeyWords                = m_Params.Keywords;
            }
            return populatedBasicSearchOpts;
        }

        /// <summary>
        /// Populates the Basic nodes like Backup SetID, Subclient-Id etc.
        /// </summary>
        /// <param name="basicOpt"></param>
        internal static void PopulateBasicOptions(BasicSearchOptions basicOpt)
        {
            // Copies the top-level options into the common-fields node and then builds the
            // app-type nodes; with a null fields node nothing happens, and PopulateSearchCriteria
            // then returns false.
            if (basicOpt.fields != null)
            {
                // Populate Common fields node
                basicOpt.fields.KeyWords            =  basicOpt.KeyWords;
                basicOpt.fields.QuerySource         = basicOpt.QuerySource;
                basicOpt.fields.QueryId             = basicOpt.QueryId.ToString();
                basicOpt.fields.SearchDataOn        = basicOpt.SearchDataOn;
                basicOpt.fields.StartOffset         = basicOpt.StartOffset;
                basicOpt.fields.PageSize            = basicOpt.PageSize;
                basicOpt.fields.MinumumFileSize     = basicOpt.MinumumFileSize;
                basicOpt.fields.MaximumFileSize     = basicOpt.MaximumFileSize;
                basicOpt.fields.Query_Type          = basicOpt.Query_Type;
                basicOpt.fields.SearchHintIsRequired= basicOpt.SearchHintIsRequired;
                basicOpt.fields.IsRawQuery          = basicOpt.IsRawQuery;
                PopulateCommonfieldSubNodes(basicOpt);
            }
        }

        /// <summary>
        /// Populates the Apptypes.
        /// </summary>
        /// <param name="basicOpt"></param>
        private static void PopulateCommonfieldSubNodes(BasicSearchOptions basicOpt)
        {
            //building the apptype node , at this point we only care about files and emails
            DM2WebLib.Query_XML_Classes.SearchAppTypes searchAppType = new DM2WebLib.Query_XML_Classes.SearchAppTypes();
            // Email flags and options are filled only when SearchEmails is set, and file flags and
            // options only when SearchFiles is set; PopulateBasicSearchOptions sets both to true,
            // so both branches run on the keyword and raw FQL paths.
            searchAppType.EMail = basicOpt.SearchEmails;
            DM2WebLib.Query_XML_Classes.AppTypeAdvanced appTypeAdvanced = new DM2WebLib.Query_XML_Classes.AppTypeAdvanced();
            if (searchAppType.EMail)
            {
                PopulateGranularEmailApptype(searchAppType, basicOpt);
                PopulateEmailOptions(appTypeAdvanced, basicOpt);
            }
            searchAppType.FileSystem = basicOpt.SearchFiles;
            if (searchAppType.FileSystem)
            {
                PopulateGranularFileApptype(searchAppType, basicOpt);
                PopulateFileSystemOptions(appTypeAdvanced, basicOpt);
            }
            try
            {
                // An exception from AddQueryStructure is swallowed, so preparation goes on even
                // when the app-type node is not added to the fields node.
                basicOpt.fields.AddQueryStructure(searchAppType);
            }
            catch
            {
                // Ignore it. as we have checked for the AppStrcutre to have being added once.
            }
            // The advanced node is kept on the options, and PopulateSearchCriteria adds it to
            // searchCriteria separately from the fields node.
            basicOpt.apptypeAdv = appTypeAdvanced;
        }

        /// <summary>
        /// Assigns the file archive and backup flags to the SearchApp Type Node.
        /// </summary>
        /// <param name="apptypeOptions">SearchAType structure</param>
        /// <param name="basicOpt">BasicSearch container</param>
        private static void PopulateGranularFileApptype(DM2WebLib.Query_XML_Classes.SearchAppTypes apptypeOptions, BasicSearchOptions basicOpt)
        {
            // Copies the file and SP archive and backup flags from the options as they stand;
            // PopulateBasicSearchOptions does not set them, and a null node is ignored.
            if (apptypeOptions != null)
            {
                apptypeOptions.FileArchived = basicOpt.FileArchived;
                apptypeOptions.FilesBackedUp = basicOpt.FilesBackedUp;
                apptypeOptions.SPArchived = basicOpt.SPArchived;
                apptypeOptions.SPBackedUp = basicOpt.SPBackedUp;
            }
        }
        /// <summary>
        /// Assigns the email flags to the SearchApp Type Node.
        /// Exch Archive, Exch Backup, Journaled and Lotus Notes.
        /// </summary>
        /// <param name="apptypeOptions">SearchAType structure</param>
        /// <param name="basicOpt">BasicSearch container</param>
        private static void PopulateGranularEmailApptype(DM2WebLib.Query_XML_Classes.SearchAppTypes apptypeOptions, BasicSearchOptions basicOpt)
        {
            if (apptypeOptions != null)
            {
                // Copies the four email flags from the options as they stand; a null node is
                // ignored.
                apptypeOptions.ExEMailArchived = basicOpt.ExEMailArchived;
                apptypeOptions.ExEMailBackedup = basicOpt.ExEMailBackedup;
                apptypeOptions.ExEMailJournaled = basicOpt.ExEMailJournaled;
                apptypeOptions.LotusNotes = basicOpt.LotusNotes;
            }
        }
        private static void PopulateEmailOptions(DM2WebLib.Query_XML_Classes.AppTypeAdvanced appType, BasicSearchOptions basicOpt)
        {
            // Adds the options' EmailOptions structure to the advanced node; a null node is
            // ignored.
            if (appType != null)
            {
                appType.AddQueryStructure(basicOpt.EmailOptions);
            }
        }

        /// <summary>
        /// Adds the file system options to the app type node.
        /// </summary>
        /// <param name="appType"></param>
        /// <param name="basicOpt"></param>
        private static void PopulateFileSystemOptions(DM2WebLib.Query_XML_Classes.AppTypeAdvanced appType, BasicSearchOptions basicOpt)
        {
            // Adds the options' FileOptions structure to the advanced node; a null node is
            // ignored.
            if (appType != null)
            {
                appType.AddQueryStructure(basicOpt.FileOptions);
            }
        }

        internal static DM2WebLib.IdmQueryBase GetNode(ArrayList nodeCollection, System.Type nodeType)
        {
            // Returns the first node whose runtime type is exactly nodeType, so an instance of a
            // derived type does not match; null when none does. Each element must be an
            // IdmQueryBase, or the cast in the foreach throws.
            foreach (DM2WebLib.IdmQueryBase node in nodeCollection)
            {
                if (node.GetType() == nodeType)
                {
                    return node;
                }
            }
            return null;
        }

        #endregion
        #region Review Set Restore Mechanism
        public bool AddAllItemsToRestoreBin()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool bSuccess = false;

            com.pelvevel.biz.restore.RestoreAll reqAdToRestoreBin = new com.pelvevel.biz.restore.RestoreAll();

            DM2ContentIndexingDataContract.RestoreAllReq restoreBinItems = new DM2ContentIndexingDataContract.RestoreAllReq();
            restoreBinItems.userInfo = new DM2ContentIndexingDataContract.UserInfo();
            restoreBinItems.container = new DM2ContentIndexingDataContract.Container();

            // Runs first because it also resolves m_resultSetID through getResultSetID, which the
            // check below and the request depend on; it also updates item status using
            // ReviewSetOption and the legal hold and ERM bits.
            UpdateItemStatusForPrevRun();

            // An empty string is what getResultSetID leaves behind when creating the container
            // failed.
            if (m_resultSetID == "")
            {
                Logger.instance().DebugLvl(functionName, 1, "Result set GUID is empty. Cannot add items to review set. Failing ");
                return false;
            }

            DM2ContentIndexingDataContract.SearchRequest searchReq = new DM2ContentIndexingDataContract.SearchRequest();
            if (XmlManagedMsg.XMLDecoder.ReadXml(m_searchRequestStr, searchReq) == null)
            {
                Logger.instance().DebugLvl(functionName, 1, "Failed to unserizlize the search request [{0}]", m_searchRequestStr);
                return false;
            }
            // Only the inner searchReq90 part is re-encoded and sent with the restore-all request.
            String searchRequestStr = XmlManagedMsg.XMLEncoder.encode(searchReq.searchReq90);
            restoreBinItems.searchRequest = searchRequestStr;
            restoreBinItems.userInfo.userGuid = m_Params.UserGUID;
            restoreBinItems.userInfo.userName = m_Params.User;
            restoreBinItems.container.containerGuid = m_resultSetID;
            restoreBinItems.container.containerType = DM2ContentIndexingDataContract.DM2EntityType.RESULT_SET;
            restoreBinItems.eContext = ERetrieveAllContext.RETRIEVE_ALL_CONTEXT_REVIEWSET;
            // The event operation records the container, the user and the keyword of the search.
            EventOperation eventOp = populateEventOperation(restoreBinItems, searchReq.searchReq90);

            CVGuiDataContract.StartPowerRestoreResp responseList = reqAdToRestoreBin.restoreAll(restoreBinItems, true, true, m_Params.JobID, eventOp);
            // A null error list counts as success; otherwise each error string is logged and false
            // is returned.
            if (responseList.errList != null && responseList.errList.Count > 0)
            {
                Logger.instance().DebugLvl(functionName, 1, "Failed to add items to review set");
                for (int i = 0; i < responseList.errList.Count; i++)
                {
                    Logger.instance().DebugLvl(functionName, 1, "Error: [{0}", responseList.errList[i].errorString);
                }
                bSuccess = false;
            }
            else
            {
                Logger.instance().DebugLvl(functionName, 1, "Successsfully added items into Review set and schedular table");
                bSuccess = true;
            }
            return bSuccess;
        }
        private DM2ContentIndexingDataContract.EventOperation populateEventOperation(DM2ContentIndexingDataContract.RestoreAllReq restoreReq, DM2ContentIndexingDataContract.CVSearchReq searchReq)
        {
            // Builds an EVENT_RETRIEVE_ALL event for the result-set container with four name-value
            // parameters: the source REVIEW_SETS, the container GUID, the search keyword and an
            // item count of 0.
            DM2ContentIndexingDataContract.EventOperation eventOperation = new DM2ContentIndexingDataContract.EventOperation();
            eventOperation.type  = DM2ContentIndexingDataContract.EventType.EVENT_RETRIEVE_ALL;
            eventOperation.containerGuid = m_resultSetID;
            eventOperation.userGuid = m_Params.UserGUID;

            System.Collections.Generic.List<DM2ContentIndexingDataContract.ParamNameValuePair> paramList
                = new List<DM2ContentIndexingDataContract.ParamNameValuePair>();

            DM2ContentIndexingDataContract.ParamNameValuePair paramItem
                = new DM2ContentIndexingDataContract.ParamNameValuePair();
            paramItem.paramName = DM2ContentIndexingDataContract.ParamName.RESULTSIGN_SOURCE;
            // Convert.ToString on the enum value stores its name as the parameter value.
            paramItem.paramValue = Convert.ToString(DM2ContentIndexingDataContract.ItemSource.REVIEW_SETS);
            paramList.Add(paramItem);

            paramItem = new DM2ContentIndexingDataContract.ParamNameValuePair();
            paramItem.paramName = DM2ContentIndexingDataContract.ParamName.RESULTSIGN_CONTAINER_GUID;
            paramItem.paramValue = m_resultSetID;
            paramList.Add(paramItem);

            paramItem = new DM2ContentIndexingDataContract.ParamNameValuePair();
            paramItem.paramName = DM2ContentIndexingDataContract.ParamName.RESULTSIGN_SEARCH_CRITERIA;
            
            // The keyword is an empty string when the request, its advanced group or its keyword
            // node is null.
            paramItem.paramValue = searchReq != null && searchReq.advSearchGrp != null && searchReq.advSearchGrp.cvSearchKeyword != null ? searchReq.advSearchGrp.cvSearchKeyword.keyword : string.Empty;
               
            paramList.Add(paramItem);

            paramItem = new DM2ContentIndexingDataContract.ParamNameValuePair();
            paramItem.paramName = DM2ContentIndexingDataContract.ParamName.ITEM_COUNT;
            paramItem.paramValue = Convert.ToString(0);
            paramList.Add(paramItem);           

            eventOperation.paramList = paramList;
            return eventOperation;
        }

        public void UpdateItemStatusForPrevRun()
        {
            int LEGAL_HOLD_OP = 2;
            int ERM_CONNECTOR_OP = 4;
            // Builds a bit mask: legal hold adds 2 and ERM adds 4, so both together give 6 and
            // neither gives 0.
            int operation = 0;
            if (m_Params.DoLegalHold == true)
            {
                operation = operation | LEGAL_HOLD_OP;
            }
            if ((m_Params.ERMConnectorInformation != null) && (m_Params.ERMConnectorInformation.Length > 0))
            {
                operation = operation | ERM_CONNECTOR_OP;
            }
            // Resolving the result set here can create the container; without one no status is
            // updated.
            if (this.getResultSetID() == null)
            {
                Logger.instance().DebugLvl("SearchManager:UpdateItemStatusForPrevRun", 1, "No result set ID.");
                return;
            }
            bool success = (new DM2WebDB.dmComplianceDirector()).UpdateItemStatusForCompDirectorPolicy(m_Params.ReviewSetOption, m_Params.UserGUID, m_resultSetID, operation, m_Params.JobID);
            Logger.instance().DebugLvl("SearchManager:UpdateItemStatusForPrevRun", 1, "Updated status of the items");
            // The update result is only logged; the method returns nothing either way.
            if (success == false)
            {
                Logger.instance().DebugLvl("SearchManager:UpdateItemStatusForPrevRun", 1, "Failed to update status. See DM2WebLog");
            }

        }

        private bool populateRestoreBinItem(string resultSetID, DM2WebLib.Result_XML_Classes.ResultItem eachItem, int index, DM2WebLib.TextFileWriter txtWriterObj, ref DM2WebDB.dmRestoreBinItem _restBinItem)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool delimResult = false;
            DM2WebDB.dmRestoreBinItem restBinItems = null;
            // Without the processing-information node, which CreateSearchObject creates, nothing
            // is written, false is returned, and _restBinItem keeps its old value.
            if (this.piNode != null)
            {
                restBinItems = new DM2WebDB.dmRestoreBinItem();
                // _restBinItem receives a new restore-bin object, and none of its fields are
                // filled here.
                _restBinItem = restBinItems;
                if (resultSetID != null)
                {
                    // Any size above 0 and at most 1 becomes 1, while a size of 0 stays 0.
                    if ((eachItem.SizeinKB > 0) && (eachItem.SizeinKB <= 1))
                    {
                        eachItem.SizeinKB = 1;
                    }
                    // Each written item gets a fresh GUID as its ID, replacing the one it had; a
                    // null resultSetID skips the write and returns false.
                    eachItem.ResultItemID = System.Guid.NewGuid().ToString();
                    delimResult = setValuesOnFile(txtWriterObj, eachItem);
                }
            }
            else
            {
                Logger.instance().DebugLvl(functionName, 2, "Error : FAST PI Node is null");  
                delimResult = false;
            }
            return delimResult;
        }
        private string getResultSetID()
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            bool containerAlreadyPresent = false;
            // A non-empty cached GUID is returned without any service call; null or an empty
            // string leads to the lookup below.
            if (m_resultSetID != null && m_resultSetID.Length != 0)
                return m_resultSetID;

            com.pelvevel.biz.container.ContainerManagement containerManagement = new com.pelvevel.biz.container.ContainerManagement();

            //First get the containers the user is already associated with 
            DM2ContentIndexingDataContract.GetContainersReq reqContainers = new DM2ContentIndexingDataContract.GetContainersReq();
            reqContainers.userGuid = m_Params.UserGUID;
            reqContainers.entityType = DM2ContentIndexingDataContract.DM2EntityType.RESULT_SET;
            // Lists the user's RESULT_SET containers; the first one whose name equals
            // ResultSetName by exact, case-sensitive comparison is used.
            DM2ContentIndexingDataContract.GetContainersResp respContainers = containerManagement.getContainers(reqContainers);
            // search for result set exisitng with this name
            if (respContainers != null)
            {
                foreach (DM2ContentIndexingDataContract.Container item in respContainers.containers)
                {
                    if (item.containerName == m_Params.ResultSetName)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Already exisiting container has been selected");
                        m_resultSetID = item.containerGuid;
                        containerAlreadyPresent = true;
                        break;
                    }
                }
            }
            // No matching name, or no response at all, leads to creating a new RESULT_SET
            // container with that name for the user.
            if (containerAlreadyPresent == false)
            {
                Logger.instance().DebugLvl(functionName, 1, "Going to create a new container");
                DM2ContentIndexingDataContract.ContainerOperationReq reqObj = new DM2ContentIndexingDataContract.ContainerOperationReq();
                reqObj.container = new DM2ContentIndexingDataContract.Container();
                reqObj.container.containerName = m_Params.ResultSetName;
                reqObj.container.containerType = DM2ContentIndexingDataContract.DM2EntityType.RESULT_SET;
                reqObj.container.description = "Created by Content Director policy";
                reqObj.entityType = DM2ContentIndexingDataContract.DM2EntityType.RESULT_SET;
                reqObj.operationType = CommonDataContract.OperationType.ADD;
                reqObj.userGuid = m_Params.UserGUID;
                reqObj.fromSite = SiteMode.SITE_DM;
                DM2ContentIndexingDataContract.ContainerOperationResp responseObj = containerManagement.performContainerOperation(reqObj);
                if (responseObj.errList != null && responseObj.errList.Count > 0)
                {
                    Logger.instance().DebugLvl(functionName, 1, "Failed to create a review set");
                    for (int i = 0; i < responseObj.errList.Count; i++)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Error: [{0}", responseObj.errList[i].errLogMessage);
                    }
                    // On failure the cache is set to an empty string and null is returned, so
                    // callers see the failure and a later call tries again.
                    m_resultSetID = "";
                    return null;
                }
                // The new container's GUID is cached for later calls.
                m_resultSetID = responseObj.container.containerGuid;
                
            }
            Logger.instance().DebugLvl(functionName, 1, "Container GUID is : [{0}", m_resultSetID);
            return m_resultSetID;
        }
        private bool setValuesOnFile(DM2WebLib.TextFileWriter txtWriterObj, DM2WebLib.Result_XML_Classes.ResultItem eachItem)
        {
            string functionName = DM2WebLib.Diagnostics.MethodTrace.GetFullyQualifiedMethodName();
            StringBuilder result = new StringBuilder(4096);

            // The delimiter comes from the DMBulkInsert_Delim setting, or from a fixed literal
            // when the setting is absent; the setting is read twice when it is present.
            string DELIMITER= new DM2WebDB.dmSetting().GetSetting("DMBulkInsert_Delim") == null ? "CV0X12" : new DM2WebDB.dmSetting().GetSetting("DMBulkInsert_Delim").ToString();

            // Writes one delimited line per item with these fields in order: ID, CommCellNo,
            // AFileId, AFileOffset, AFileLength, AppType, SizeinKB, ModifiedTime, JobId, the
            // item's XML, FilePath, ContentId and ClientId. Each field is followed by the
            // delimiter, and the tag list comes last.
            result.Append(eachItem.ResultItemID);//1
            result.Append(DELIMITER);

            result.Append(eachItem.CommCellNo);//2
            result.Append(DELIMITER);

            result.Append(eachItem.AFileId);//3
            result.Append(DELIMITER);

            result.Append(eachItem.AFileOffset);//4 
            result.Append(DELIMITER);

            result.Append(eachItem.AFileLength);
            result.Append(DELIMITER);

            result.Append(eachItem.AppType);
            result.Append(DELIMITER);

            result.Append(eachItem.SizeinKB);
            result.Append(DELIMITER);

            // The modified time is formatted with the culture named by Constants.CULTURE_INFO
            // rather than the thread's current culture.
            result.Append((eachItem.ModifiedTime).ToString((new CultureInfo(Constants.CULTURE_INFO))));
            result.Append(DELIMITER);

            result.Append(eachItem.JobId);
            result.Append(DELIMITER);

            result.Append(eachItem.BuildXML());
            result.Append(DELIMITER);

            result.Append(eachItem.FilePath);
            result.Append(DELIMITER);

            result.Append(eachItem.ContentId);
            result.Append(DELIMITER);

            result.Append(eachItem.ClientId);
            result.Append(DELIMITER);
            /* Added for Dynamic tagging */
            int tagsStart = result.Length;
            // The null-conditional operator makes tags null when the item has no Tags node, which
            // leads to the else branch below.
            DM2WebLib.IdmResultSetBase[] tags = eachItem.GetNode(typeof(DM2WebLib.Result_XML_Classes.Tags).ToString())?.GetNodeList(typeof(DM2WebLib.Result_XML_Classes.Tag).ToString());
            if (tags != null)
            {
                for (int j = 0; j < tags.Length; j++)
                {
                    DM2WebLib.Result_XML_Classes.Tag tag = tags[j] as DM2WebLib.Result_XML_Classes.Tag;
                    // Only tags whose UserID equals the job user's GUID are written; the
                    // comparison is exact string equality.
                    if (tag.UserID == m_Params.UserGUID)
                    {
                        // The separator goes between the tags written; tags of other users are
                        // skipped.
                        if (result.Length != tagsStart)
                        {
                            result.Append(Constants.SEMICOLON_SEPARATOR);
                        }
                        // Example: tags A and C of this user with B of another user in between
                        // give A, the separator, then C.
                        result.Append(tag.TagID);

                        Logger.instance().DebugLvl(functionName, 5, "Tag GUIDs added to ResultSet for the current User[{0}] :[{1}]", tag.UserID, tag.TagID);

                    }
                    else
                    {
                        Logger.instance().DebugLvl(functionName, 5, "Tag GUIDs not added to ResultSet for the current User[{0}] :[{1}]", m_Params.UserGUID, tag.TagID);
                    }
                }
            }
            else
            {
                Logger.instance().DebugLvl(functionName, 5, "Tag list was null so no tags are added{0}.......", string.Empty);
            }

            // The writer's result becomes the result of this method.
            return txtWriterObj.write(result.ToString(), false, true);
        }

        


        /// <summary>
        /// restore items
        /// </summary>
        /// <param name="isPSTRestore">is pst restore</param>
        /// <param name="isRestoreToZIP">is restore to zip</param>
        /// <param name="isLegalHold">is legalhold</param>
        /// <param name="jobId">job Id</param>
        /// <param name="LHJobId">lh jobID </param>
        /// <param name="options">options</param>
        /// <param name="isERM">isERM</param>
        /// <returns>true if the restore job was submitted</returns>
        protected bool RestoreItems( bool isPSTRestore, bool isRestoreToZIP, bool isLegalHold, ref int jobId, ref int LHJobId, Object[] options, bool isERM)
        {
            string functionName = "SearchResultsManager::RestoreItems";

            // Without a positive destination client ID nothing is read or submitted.
            int clientID = Utils.getDestinationClientID();
            if (clientID <= 0)
            {
                Logger.instance().DebugLvl(functionName, 1, "RESTORE CANNOT PROCEED. DESTINATION CLIENT ID:[{0}].", clientID);
                return false;
            }
            DM2WebDB.InsertPowerRstSearchPathReq rstItemList = new  DM2WebDB.InsertPowerRstSearchPathReq();
            DM2WebDB.InsertPowerRstSearchPathReq restoredList =new   DM2WebDB.InsertPowerRstSearchPathReq();

            // Reads the container's items through SelectNonRestoredItemsByContainerId; the helper
            // returns null when the query finds no rows, and that makes the restore fail below.
            System.Collections.ArrayList restoreBinItems = GetRestoreBinItemsByContainerID(m_resultSetID);//Get all items
           
            if (restoreBinItems != null)
            {
                for (int j = 0; j < restoreBinItems.Count; j++)
                {
                    ResultItemDataHolder itemsHolder = restoreBinItems[j] as ResultItemDataHolder;
                    DM2WebLib.Result_XML_Classes.ResultItem eachItem = itemsHolder.ResultItemData;
                    // Items whose Attribute has the DIFF_ITEM_INSERTED bit set are restored with
                    // the FSiDA app type instead of their own; the test masks that one bit, so
                    // other bits do not matter.
                    if ((eachItem.Attribute & System.Convert.ToInt32(DM2WebDB.EDMResultSetAttribute.DIFF_ITEM_INSERTED)) == System.Convert.ToInt32(DM2WebDB.EDMResultSetAttribute.DIFF_ITEM_INSERTED))
                    {
                        eachItem.AppType = Constants.FSiDA_AppType;
                    }


                    // Items whose AFileId appears in the skip list are left out; when the skip
                    // list is null every item goes through.
                    ArrayList arcFilesToSkip = Utils.getListofArcFilesTobeSkipped();
                    double toBeViewedTotalSizeInKB = 0;
                    if (arcFilesToSkip != null)
                    {
                        if (!arcFilesToSkip.Contains(eachItem.AFileId.ToString()))
                        {
                            DM2WebDB.dmResultSet.ERestoreStatus status = itemsHolder.RestoreStatus;
                            addRestoreSearchItems(eachItem, status, isPSTRestore, isRestoreToZIP, isLegalHold,
                                ref rstItemList, ref restoredList, ref toBeViewedTotalSizeInKB, isERM);
                        }
                    }
                    else
                    {
                        DM2WebDB.dmResultSet.ERestoreStatus status = itemsHolder.RestoreStatus;
                        addRestoreSearchItems(eachItem, status, isPSTRestore, isRestoreToZIP, isLegalHold,
                            ref rstItemList, ref restoredList, ref toBeViewedTotalSizeInKB, isERM);
                    }
                }
            }
            else
            {
                Logger.instance().DebugLvl(functionName, 2, (ulong)m_Params.JobID, "Failed to get the list of items that should be populated in the schedular table for restore");
                return false;
            }

            // restoredList holds items already restored or partially restored and is only counted
            // in this log; only rstItemList is sent to the scheduler.
            Logger.instance().DebugLvl(functionName, 2, (ulong)m_Params.JobID, 
                "To-be-Restored list count [{0}], Restored list count [{1}].",rstItemList.RestoreItemCount,restoredList.RestoreItemCount);
            DM2WebDB.dmSchedule dmSchdMgr = new DM2WebDB.dmSchedule();

            // The scheduler call receives jobId and LHJobId by reference; a false result fails the
            // whole restore.
            if (dmSchdMgr.SubmitRestoreToScheduler(m_Params.UserGUID, rstItemList, null, ref jobId,ref LHJobId,false) == false)
            {
                Logger.instance().DebugLvl(functionName, 1, "Restore job could not be submitted.");
                return false;
            }
            else
            {
                Logger.instance().DebugLvl(functionName, 1, "Restore job submitted successfully.");
                return true;
            }

        }


        private void addRestoreSearchItems(DM2WebLib.Result_XML_Classes.ResultItem eachItem, DM2WebDB.dmResultSet.ERestoreStatus status,
            bool isPSTRestore, bool isRestoreToZIP, bool isLegalHold, ref DM2WebDB.InsertPowerRstSearchPathReq rstSearchItemList, ref DM2WebDB.InsertPowerRstSearchPathReq restoredList,
            ref double toBeViewedTotalSizeInKB, bool isERM)
        {
            // The search item starts with the file name and an empty link name; the branches below
            // fill the link for email items and, outside PST restores, the full path for file
            // system items.
            DM2WebDB.PowerRstSearchItem restItem = new DM2WebDB.PowerRstSearchItem(0, 0, eachItem.CommCellNo, eachItem.AppType,
                        eachItem.AppId, (int)eachItem.AFileId, (long)eachItem.AFileOffset, eachItem.FileName, "");

            if (DM2WebLib.Utilities.isEmailTypeIDA(eachItem.AppType))
            {
                // For email items the EMail node under AppTypeSpecific supplies the link, and a
                // null link becomes an empty string.
                DM2WebLib.Result_XML_Classes.EMail email = (DM2WebLib.Result_XML_Classes.EMail)eachItem.GetNode(typeof(DM2WebLib.Result_XML_Classes.AppTypeSpecific).ToString()).GetNode(typeof(DM2WebLib.Result_XML_Classes.EMail).ToString());
                restItem.exchLinkName = email.Links;
                if (email.Links == null)
                {
                    restItem.exchLinkName = "";
                }
            }
            else if (!isPSTRestore && DM2WebLib.Utilities.isFileSystemTypeIDA(eachItem.AppType))
            { // If this is a pst restore then we don't need to set any path
                restItem.fileName = eachItem.FilePath;
            }
            restItem.status = (int)status;

            // Routing: a plain restore sends items whose status is neither restored nor partially
            // restored, adds their size to the running total, and puts the rest in restoredList;
            // legal hold or ERM sends every item; a PST restore sends only email items. Example:
            // in a PST restore a file system item goes into neither list.
            if (!isPSTRestore && !isLegalHold && !isERM)
            {
                if (restItem.status != Convert.ToInt32(DM2WebDB.dmResultSet.ERestoreStatus.eRestored) &&
                        restItem.status != Convert.ToInt32(DM2WebDB.dmResultSet.ERestoreStatus.ePartiallyRestored))
                {
                    rstSearchItemList.AddRestoreItem(restItem);
                    toBeViewedTotalSizeInKB = toBeViewedTotalSizeInKB + eachItem.SizeinKB;
                }
                else
                {
                    restoredList.AddRestoreItem(restItem);
                }
            }
            else if (isLegalHold || isERM)
            {
                rstSearchItemList.AddRestoreItem(restItem);
            }
            else if (isPSTRestore && DM2WebLib.Utilities.isEmailTypeIDA(eachItem.AppType))
            {
                //This should be stored even if the items have been restored earlier
                rstSearchItemList.AddRestoreItem(restItem);
            }
        }

        private System.Collections.ArrayList GetRestoreBinItemsByContainerID(string containerId)
        {
            System.Collections.ArrayList itemList = null;
            System.Data.DataTable binItems = (new DM2WebDB.dmRestoreBinItem()).SelectNonRestoredItemsByContainerId(containerId,true);
            // Zero rows give null rather than an empty list, and RestoreItems treats null as a
            // failure.
            if (binItems.Rows.Count > 0)
            {
                itemList = new System.Collections.ArrayList();
                foreach (System.Data.DataRow r in binItems.Rows)
                {
                    // Columns are addressed by the names of dmResultSet.Columns members picked by
                    // numeric value; four of them supply the item XML, the ID, the attribute and
                    // the restore status.
                    string resultItem = r[((DM2WebDB.dmResultSet.Columns)9).ToString()].ToString();
                    string _ResultItemID = r[((DM2WebDB.dmResultSet.Columns)0).ToString()].ToString();
                    int _Attribute = System.Convert.ToInt32(r[((DM2WebDB.dmResultSet.Columns)17).ToString()]);
                    DM2WebDB.dmResultSet.ERestoreStatus restoreStatus = (DM2WebDB.dmResultSet.ERestoreStatus)r[((DM2WebDB.dmResultSet.Columns)15).ToString()];
                    DM2WebLib.Result_XML_Classes.ResultItem newItem = new DM2WebLib.Result_XML_Classes.ResultItem();
                    // A row whose XML fails to parse is skipped, so the list can be shorter than
                    // the row count or even empty; the stored ID and attribute overwrite those
                    // inside the parsed XML.
                    if (newItem.ParseXML(resultItem)){
                            newItem.ResultItemID = _ResultItemID;
                            newItem.Attribute = _Attribute;
                            itemList.Add(new ResultItemDataHolder(newItem, restoreStatus)); 
                    }
                }
            }
            return itemList;
        }

        /// <summary>
        /// Submit the selected results set for legal hold. 
        /// LH job id is returned back in the search request in restore the items will be chained with LH
        /// job id to backup the items for the newly created Legalhold. 
        /// </summary>
        /// <param name="isTaggingSelected"></param>
        /// <param name="isERMSelected"></param>
        /// <returns>true if the items were added to the legal hold</returns>
        internal bool SubmitForLegalHoldOldWay(bool isTaggingSelected, bool isERMSelected)
        {
            string functionName = "SearchManager:SubmitForLegalHold";

            // A null name becomes empty, and surrounding spaces are removed before the name is
            // checked or used.
            string legalHoldName = (m_Params.LegalHoldName ?? string.Empty).Trim();
            // create a new legal hold only when requested and the name is not yet in use,
            // otherwise the items are added to the existing legal hold
            if (m_Params.CreateNewLH && !(new DM2WebDB.dmLegalHold()).Exists(legalHoldName))
            {
                // On the create path an empty name fails with a log entry. An existing name, or
                // CreateNewLH turned off, leads to the branch that adds to an existing hold
                // instead.
                if (!String.IsNullOrEmpty(legalHoldName))
                {
                    // The retention date defaults to the DateTime.MinValue date, meaning none was
                    // given; a positive LHretentionTime is converted from Unix time.
                    System.DateTime retentionTime = System.DateTime.MinValue.Date;
                    // take client time only if the retention time is given.
                    System.DateTime clientLocalTime = retentionTime;
                    if (m_Params.LHretentionTime > 0) // code to extract and verify, will call a different function.
                    {
                        retentionTime = Utils.GetDateTimeFromUnixTime(m_Params.LHretentionTime);
                        clientLocalTime = retentionTime;                        
                    }
                    // A retention date that is set must fall after today: today or any earlier day
                    // fails, and tomorrow passes. MinValue and MaxValue dates skip the check.
                    if ((clientLocalTime.Date != System.DateTime.MinValue.Date) && 
                        (clientLocalTime.Date != System.DateTime.MaxValue.Date) )
                    {                        
                        if (clientLocalTime.Date <= System.DateTime.Now.Date)
                        {
                            debug.DebugLvl(functionName, 1,
                                    "Retention date selected is not valid. Please provide a different date. Retention time Provided in Unix Time: [{0}], DateTime: [{1}]",
                                    m_Params.LHretentionTime, retentionTime);
                            return false;
                        }
                    }


                    string compPolicyID = string.Empty;
                    int backupSetID = -1;
                    int retentionPolicyID = m_Params.LegalHoldSP;
                    // A retention policy ID of 0 means none was chosen, and the hold is not
                    // created.
                    if (retentionPolicyID == 0)
                    {
                        debug.DebugLvl(functionName, 1, "Please select Retention Policy for the Hold. The retention policy ID:[{0}]",retentionPolicyID);
                        return false;
                    }
                    // Insert returns the new policy ID and backup set ID by reference; both a true
                    // result and a positive backup set ID are needed to go on.
                    bool retValue = new DM2WebDB.dmLegalHold().Insert(legalHoldName, "Compliance Policy Created",
                        clientLocalTime, retentionPolicyID, m_Params.LHDestClientID, m_Params.UserGUID, "",
                        DM2WebDB.dmLegalHold.DM2CompliancePolicy_Flags.DM2_CSlegalHold, ref compPolicyID, ref backupSetID);

                    if (retValue && backupSetID > 0)
                    {
                        // The result set's items are then queued for the new hold with the NEW_LH
                        // attribute.
                        if (!AddItemsToExistingLegalHold(compPolicyID, backupSetID, retentionTime, legalHoldName, Constants.NEW_LH))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        debug.DebugLvl(functionName, 1,
                                "Unable to create new Legal Hold. compPolicyID: [{0}], backupSetID: [{1}], clientTime : [{2}], legalHoldName : [{3}] ",
                                compPolicyID, backupSetID, clientLocalTime, legalHoldName);
                        return false;
                    }

                }
                else
                {
                    debug.DebugLvl(functionName, 1, "Legal hold name is empty or null");
                    return false;                    
                }
            }
            else // add to existing legal hold
            {
                // use the name to know the policy id and backupset id
                string compPolicyID = GetCompliancePolicyId(legalHoldName);
                // Both IDs come from the cached legal hold table; an empty policy ID or a backup
                // set ID of 0 or less fails.
                int backupSetID = GetBackupSetId(legalHoldName);
                if (compPolicyID == string.Empty || backupSetID <= 0)
                {
                    debug.DebugLvl(functionName, 1, "Failed to find the compliance id or backupset id to add items to legal hold");
                    debug.DebugLvl(functionName, 1, "For LegalHoldName :[{0}], LegalHoldID: [{1}], BackupSetId [{2}] ", legalHoldName, compPolicyID, backupSetID);
                    return false;
                }
                System.DateTime retentionTime = System.DateTime.MinValue.Date;

                // The retention time is converted the same way on this path but not validated
                // against today.
                if (m_Params.LHretentionTime > 0)
                {
                    retentionTime = Utils.GetDateTimeFromUnixTime(m_Params.LHretentionTime);
                }
                // Queues the result set's items with the EXISTING_LH attribute.
                if (!AddItemsToExistingLegalHold(compPolicyID, backupSetID, retentionTime, legalHoldName, Constants.EXISTING_LH))
                {
                    return false;
                }
                
            }
            return true;
        }
        internal bool SubmitForLegalHold(bool isTaggingSelected, bool isERMSelected)
        {
            // Delegates to SubmitToLH with reference copy off, so the items are taken from the
            // result-set container.
            return SubmitToLH(false);
        }

        /// <summary>
        /// Submit the selected results set for legal hold Or to create a review set in reference mode 
        /// </summary>
        /// <param name="isReferenceCopy">True for refernce copy mode</param>
        /// <returns>True to denote the success</returns>
        public Boolean SubmitToLH(Boolean isReferenceCopy)
        {
            string functionName = "SearchManager:SubmitToLH";
            Boolean retValue = false;
            try
            {
                debug.DebugLvl(functionName, 1, " Submit to Legalhold with ReferenceCopy enabled = [{0}]", isReferenceCopy);

                // The retention date is checked as in SubmitForLegalHoldOldWay: a set date of
                // today or earlier stops the submission before any container work.
                System.DateTime retentionTime = System.DateTime.MinValue.Date;
                if (m_Params.LHretentionTime > 0) // code to extract and verify, will call a different function.
                {
                    retentionTime = Utils.GetDateTimeFromUnixTime(m_Params.LHretentionTime);
                }
                if ((retentionTime.Date != System.DateTime.MinValue.Date) && 
                    (retentionTime.Date != System.DateTime.MaxValue.Date) )
                {
                    if (retentionTime.Date <= System.DateTime.Now.Date)
                    {
                        debug.DebugLvl(functionName, 1,
                                "Retention date selected is not valid. Please provide a different date. Retention time Provided in Unix Time: [{0}], DateTime: [{1}]",
                                m_Params.LHretentionTime, retentionTime);
                        return false;
                    }
                }

                // A hold name that does not exist yet is created as a LEGAL_HOLD container
                // carrying the storage policy and the LHretentionTime value as given; an existing
                // hold is reused.
                if (!(new com.pelvevel.biz.legalhold.LegalHoldImpl()).isLegalHoldNameExist(m_Params.LegalHoldName))
                {
                    com.pelvevel.biz.container.ContainerManagement containerManagement = new com.pelvevel.biz.container.ContainerManagement();
                    DM2ContentIndexingDataContract.ContainerOperationReq reqObj = new DM2ContentIndexingDataContract.ContainerOperationReq();
                    reqObj.container = new DM2ContentIndexingDataContract.Container();
                    reqObj.container.containerName = m_Params.LegalHoldName;
                    reqObj.container.containerType = DM2ContentIndexingDataContract.DM2EntityType.LEGAL_HOLD;
                    reqObj.container.description = "Created by Content Director policy";
                    reqObj.entityType = DM2ContentIndexingDataContract.DM2EntityType.LEGAL_HOLD;
                    reqObj.operationType = CommonDataContract.OperationType.ADD;
                    reqObj.userGuid = m_Params.UserGUID;
                    reqObj.fromSite = SiteMode.SITE_DM;

                    reqObj.container.legalHold = new DM2ContentIndexingDataContract.LegalHold();
                    reqObj.container.legalHold.description = "Created by Content Director policy";
                    reqObj.container.legalHold.emailIds = "";
                    reqObj.container.legalHold.name = m_Params.LegalHoldName;
                    reqObj.container.legalHold.userId = m_Params.UserGUID;
                    reqObj.container.legalHold.storagePolicy = m_Params.LegalHoldSP;
                    reqObj.container.legalHold.retentionPeriod = m_Params.LHretentionTime;
                    // Reference copy is sent as 1; otherwise the field keeps its default value.
                    if (isReferenceCopy == true)
                    {
                        reqObj.container.legalHold.isReferenceCopy = 1;
                    }
                    DM2ContentIndexingDataContract.ContainerOperationResp responseObj = containerManagement.performContainerOperation(reqObj);
                    // Creation errors are logged and end the call with false before any item is
                    // added.
                    if (responseObj.errList != null && responseObj.errList.Count > 0)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Failed to create a legal hold");
                        for (int i = 0; i < responseObj.errList.Count; i++)
                        {
                            Logger.instance().DebugLvl(functionName, 1, "Error: [{0}", responseObj.errList[i].errLogMessage);
                        }
                        retValue = false;
                        return retValue;
                    }
                    Logger.instance().DebugLvl(functionName, 1, "Created legal hold [{0}]", m_Params.LegalHoldName);
                }
                else
                {
                    Logger.instance().DebugLvl(functionName, 1, "Legal hold [{0}] already exisits", m_Params.LegalHoldName);
                }

                //form the request
                com.pelvevel.biz.container.ContainerManagement containerManagementObj = new com.pelvevel.biz.container.ContainerManagement();
                DM2ContentIndexingDataContract.ContainerItemOpearationReq reqObject = new DM2ContentIndexingDataContract.ContainerItemOpearationReq();
                reqObject.jobId = m_Params.JobID;

                reqObject.isCompliancePolicy = true;
                // By default the items come from the result-set container m_resultSetID; reference
                // copy instead sends the re-encoded search request and marks the operation as on a
                // search query.
                reqObject.operationOn = ContainerItemOpOn.RESULT_SET;

                if (isReferenceCopy == true)
                {
                    // move the items of review set to legal hold
                    reqObject.operationOn = ContainerItemOpOn.SEARCH_QUERY;

                    DM2ContentIndexingDataContract.SearchRequest searchReq = new DM2ContentIndexingDataContract.SearchRequest();
                    if (XmlManagedMsg.XMLDecoder.ReadXml(m_searchRequestStr, searchReq) == null)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Failed to unserizlize the search request [{0}]", m_searchRequestStr);
                        return false;
                    }
                    String searchRequestStr = XmlManagedMsg.XMLEncoder.encode(searchReq.searchReq90);
                    reqObject.searchRequest = searchRequestStr;
                }
                else
                {
                    reqObject.orgContainer = new DM2ContentIndexingDataContract.Container();
                    reqObject.orgContainer.containerGuid = m_resultSetID;                    
                }

                reqObject.operationType = DM2ContentIndexingDataContract.ContainerItemOpType.ADD;
                reqObject.userInfo = new DM2ContentIndexingDataContract.UserInfo();
                reqObject.userInfo.userGuid = m_Params.UserGUID;

                com.pelvevel.biz.legalhold.LegalHoldImpl lh = new com.pelvevel.biz.legalhold.LegalHoldImpl();                
                // The target container is looked up by hold name and user, and it can be null.
                reqObject.container = lh.getLegalHold(m_Params.LegalHoldName,m_Params.UserGUID);

                EventOperation eventOp = null;                
                // For a result-set submission with a positive job ID and a found hold,
                // PruneLegalHoldItemsToBackup runs for that hold and job; its result is only
                // logged.
                if( (isReferenceCopy == false) && (m_Params.JobID > 0) && ( reqObject.container != null))
                {
                    bool isPruned = lh.PruneLegalHoldItemsToBackup(reqObject.container.containerGuid,reqObject.jobId);
                    Logger.instance().DebugLvl(functionName, 1, "Pruning for JobId [{0}] returned with value [{1}]..",m_Params.JobID,isPruned);
                }
                // No event operation is passed with the item operation.
                DM2ContentIndexingDataContract.GenericResp responseObject = containerManagementObj.PerformContainerItemOperation(reqObject,eventOp,false);
                if (responseObject.errList != null && responseObject.errList.Count > 0)
                {
                    retValue = false;
                    Logger.instance().DebugLvl(functionName, 1, "Failed to add items to legal hold");
                    for (int i = 0; i < responseObject.errList.Count; i++)
                    {
                        Logger.instance().DebugLvl(functionName, 1, "Error: [{0}", responseObject.errList[i].errLogMessage);
                    }
                }
                else
                {
                    Logger.instance().DebugLvl(functionName, 1, "Added items to LegalHold");
                    retValue = true;
                }
            }
            catch (System.Exception e)
            {
                // Any exception is logged and gives false.
                Logger.instance().logException(functionName, e);
                retValue = false;
            }
            return retValue;
        }
        public bool PopulateERMOptions()
        {
           
            // Returns true without reading or changing anything.
            return true;
        }

        public string GetCompliancePolicyId(string legalHoldName)
        {
            string functionName = "SearchManager:GetCompliancePolicyId";
            string compPolicyID = string.Empty;
            // The table is loaded once, filtered by the first name given; later calls with another
            // name search the same rows and can return an empty ID.
            if (legalHoldDT == null)
            {
                legalHoldDT = new DM2WebDB.dmLegalHold().Select(legalHoldName,null);
            }
            // search for our comp policy
            if (legalHoldDT != null && legalHoldDT.Rows.Count > 0)
            {
                for (int i = 0; i < legalHoldDT.Rows.Count; i++)
                {
                    System.Data.DataRow r = legalHoldDT.Rows[i];

                    string lhName = r[((DM2WebDB.dmLegalHold.Columns)1).ToString()].ToString();
                    // Names are compared exactly, and the first matching row supplies the policy
                    // ID.
                    if (legalHoldName == lhName)
                    {
                        compPolicyID = r[((DM2WebDB.dmLegalHold.Columns)0).ToString()].ToString();                        
                        break; // this is for the real world case
                    }
                }
            }
            debug.DebugLvl(functionName, 4, "For LegalHoldName :[{0}], LegalHoldID: [{1}]", legalHoldName, compPolicyID);

            return compPolicyID;
        }
        public int GetBackupSetId(string legalHoldName)
        {
            string functionName = "SearchManager:GetBackupSetId";
            int backupSetID = -1;
            if (legalHoldDT == null)
            {
                legalHoldDT = new DM2WebDB.dmLegalHold().Select(legalHoldName, null);
            }
            // search for our comp policy
            if (legalHoldDT != null && legalHoldDT.Rows.Count > 0)
            {
                for (int i = 0; i < legalHoldDT.Rows.Count; i++)
                {
                    System.Data.DataRow r = legalHoldDT.Rows[i];

                    string lhName = r[((DM2WebDB.dmLegalHold.Columns)1).ToString()].ToString();
                    if (legalHoldName == lhName)
                    {
                        // If the stored value does not parse, TryParse sets backupSetID to 0,
                        // which SubmitForLegalHoldOldWay treats as not found.
                        Int32.TryParse(r[((DM2WebDB.dmLegalHold.Columns)4).ToString()].ToString(), out backupSetID);
                        break; // this is for the real world case
                    }
                }
            }
            debug.DebugLvl(functionName, 4, "For LegalHoldName :[{0}], BackupSetID: [{1}]", legalHoldName, backupSetID);
            return backupSetID;
        }
        private bool AddItemsToExistingLegalHold(string compPolicyID, int backupSetID, DateTime clientTime, string legalHoldName, int attr)
        {
            string functionName = "AddItemsToLegalHold";
            try
            {
                // Both job IDs are the job's own ID, so items are written only when that ID is
                // positive.
                int backupJobID = m_Params.JobID;
                int lhJobID = m_Params.JobID;

                System.Collections.ArrayList restoreBinItems = GetRestoreBinItemsByContainerID(m_resultSetID);
                DM2WebDB.LegalHoldItemsToBackup itemsToBackup = new DM2WebDB.LegalHoldItemsToBackup();

                // Items are built only with a non-empty hold name and at least one container item;
                // otherwise the list stays empty and the method still returns true.
                if (!string.IsNullOrEmpty(legalHoldName) && restoreBinItems != null && restoreBinItems.Count > 0)
                {
                    string containerInfo = "<ContainerInfo />";
                    // Teaser and subject limits fall back to 512 when the configured value is 0 or
                    // negative.
                    int teaserLength = Utils.getTruncateLength();
                    if (teaserLength <= 0)
                    {
                        teaserLength = 512;
                    }
                    int maxSubjectLength = Utils.getMaxSubjectLineLength();
                    if (maxSubjectLength <= 0)
                    {
                        maxSubjectLength = 512;
                    }

                    for (int i = 0; i < restoreBinItems.Count; i++)
                    {
                        DM2WebLib.Result_XML_Classes.ResultItem eachItem = (restoreBinItems[i] as ResultItemDataHolder).ResultItemData;
                        string itemName = string.Empty;
                        string ownerName = string.Empty;
                        string recipients = string.Empty;
                        string folderPath = string.Empty;
                        DM2WebDB.LegalHoldBackupItem backupItem;

                        // Email items are named by their subject plus .msg, or with no extension
                        // when isLotusNotesTypeIDA accepts the app type; a blank subject gives
                        // Untitled. Other items use their file name and folder path.
                        if (DM2WebLib.Utilities.isEmailTypeIDA(eachItem.AppType))
                        {
                            string extension = "";
                            if (DM2WebLib.Utilities.isLotusNotesTypeIDA(eachItem.AppType))
                            {
                                extension = "";
                            }
                            else
                            {
                                extension = ".msg";
                            }
                            DM2WebLib.Result_XML_Classes.EMail email = (DM2WebLib.Result_XML_Classes.EMail)eachItem.GetNode(typeof(DM2WebLib.Result_XML_Classes.AppTypeSpecific).ToString()).GetNode(typeof(DM2WebLib.Result_XML_Classes.EMail).ToString());
                            if (email != null && email.Subject != null && email.Subject.Trim() != string.Empty)
                            {
                                if (email.Subject.Length > maxSubjectLength)
                                {
                                    // Example: with a limit of 512, a 600-character subject is cut
                                    // to its first 511 characters.
                                    email.Subject = email.Subject.Substring(0, maxSubjectLength - 1);
                                }
                                itemName = email.Subject + extension;
                            }
                            else
                            {
                                itemName = "Untitled" + extension;
                            }
                            if (email != null && !string.IsNullOrEmpty(email.From))
                            {
                                // The owner name is derived from the sender field when one is
                                // present.
                                ownerName = com.pelvevel.biz.container.ContainerUtils.getOwnerName(email.From);
                            }
                        }
                        else
                        {
                            itemName = eachItem.FileName;
                            folderPath = eachItem.FolderPath;
                        }

                        if (eachItem.DynTeaser != null && eachItem.DynTeaser.Length > teaserLength)
                        {
                            // The teaser is cut the same way, to teaserLength - 1 characters.
                            eachItem.DynTeaser = eachItem.DynTeaser.Substring(0, teaserLength - 1);
                        }

                        // Each backup item carries the hold job ID, the policy ID, the result-set
                        // GUID, the item's ID and XML, the hold name, client name, app type
                        // description, item name, comments, owner and folder path; recipients
                        // stays an empty string.
                        backupItem = new DM2WebDB.LegalHoldBackupItem(lhJobID, 2, eachItem.CommCellNo, compPolicyID, m_resultSetID,
                            eachItem.ResultItemID, eachItem.BuildXML(), string.Empty, legalHoldName, Utils.GetClientName(eachItem.ClientId),
                            DM2WebLib.Utilities.GetAppTypeDescription(eachItem.AppType), itemName, string.Empty, containerInfo,
                            eachItem.Comments, ownerName, recipients, folderPath);
                        itemsToBackup.AddItemToBackup(backupItem);
                    }
                }

                if (lhJobID > 0 || backupJobID > 0)
                {
                    if (itemsToBackup.BackupItemCount > 0)
                    {
                        for (int i = 0; i < itemsToBackup.BackupItemCount; i++)
                        {
                            // The job ID is written onto every item again before the bulk insert.
                            itemsToBackup[i].JobId = lhJobID;
                        }
                        // The staging path is the staging directory and the user GUID joined
                        // directly, with no separator added.
                        string stagingPath = m_Params.DM2StagingPath + m_Params.UserGUID;
                        if (new DM2WebDB.dmLegalHoldItemsToBackup().BulkInsertLegalHoldItemsToBackup(itemsToBackup, stagingPath))
                        {
                            debug.DebugLvl(functionName, 2, "Received Parameters : Power Restore JobID [{0}]", backupJobID);
                            debug.DebugLvl(functionName, 2, "Received Parameters : Legal Hold JobID [{0}]", lhJobID);
                            debug.DebugLvl(functionName, 2, "Inserted Legal Hold items successfully");
                        }
                        else
                        {
                            debug.DebugLvl(functionName, 1, "Received Parameters : Power Restore JobID [{0}]", backupJobID);
                            debug.DebugLvl(functionName, 1, "Received Parameters : Legal Hold JobID [{0}]", lhJobID);
                            debug.DebugLvl(functionName, 1, "Failed to insert Legal Hold items.");
                            // A failed bulk insert returns false; exceptions are logged and also
                            // give false.
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                debug.logException(functionName, ex);
            }
            return false;
        }

        /// <summary>
        /// Gets the name of a tag, caching the names already looked up.
        /// </summary>
        /// <param name="tagID">the tag GUID</param>
        /// <returns>the tag name</returns>
        private string GetTagName(string tagID)
        {
            string tagName = string.Empty;
            // A null or empty ID gives an empty string without a lookup.
            if (!string.IsNullOrEmpty(tagID))
            {
                if (tagDict == null)
                {
                    tagDict = new System.Collections.Generic.Dictionary<string, string>();
                }
                // On a miss TryGetValue sets tagName to null, so a tag that the database does not
                // return gives null rather than an empty string.
                tagDict.TryGetValue(tagID, out tagName);
                if (string.IsNullOrEmpty(tagName))
                {
                    // On a miss the name is read from the tagging table and stored in the cache
                    // for later calls.
                    tagTable = new DM2WebDB.dmTagging().getTagInfo(tagID, 0, (DM2WebDB.EDMEnabledDisabledTag)(-1));
                    foreach (System.Data.DataRow r in tagTable.Rows)
                    {
                        tagName = r[((DM2WebDB.dmTagging.Columns)1).ToString()].ToString();
                        tagDict.Add(tagID, tagName);
                    }
                }
            }
            return tagName;
        }

        /// <summary>
        /// Adds and removes the requested tags on all items of the result set.
        /// </summary>
        /// <returns>true if adding or removing tags succeeded</returns>
        internal bool SubmitForTagging()
        {
            string functionName = "SearchManager:SubmitForTagging";
            string resultSetID = m_resultSetID;
            string userGUID = m_Params.UserGUID;
            bool allItems = true;
            bool isResultSet = true;
            bool tagsAdded = false;
            bool tagsRemoved = false;

            // Additions and removals run separately over all items of the result set for this user
            // and job; the -1 argument and the two true flags are passed as given.
            if (m_Params.TagListAdd.Count > 0)
            {
                System.Collections.ArrayList tagListAdd = m_Params.TagListAdd;
                tagsAdded = new DM2WebDB.dmTagging().AddTagsOnAllItems(resultSetID, userGUID, tagListAdd, allItems, -1, isResultSet, m_Params.JobID);
                debug.DebugLvl(functionName, 5, "Adding all tags returned [{0}]", tagsAdded);
                debug.DebugLvl(functionName, 5, "RestoreBinID :[{0}]", resultSetID);
                debug.DebugLvl(functionName, 5, "Logged in User :[{0}]", userGUID);
                debug.DebugLvl(functionName, 5, "Number of tags :[{0}]", tagListAdd != null ? tagListAdd.Count : 0);
            }
            if (m_Params.TagListDelete.Count > 0)
            {
                System.Collections.ArrayList tagListDelete = m_Params.TagListDelete;
                tagsRemoved = new DM2WebDB.dmTagging().RemoveTagsOnAllItems(resultSetID, userGUID, tagListDelete, allItems, -1, isResultSet, m_Params.JobID);
                debug.DebugLvl(functionName, 5, "Removing all tags returned [{0}]", tagsRemoved);
                debug.DebugLvl(functionName, 5, "RestoreBinID :[{0}]", resultSetID);
                debug.DebugLvl(functionName, 5, "Logged in User :[{0}]", userGUID);
                debug.DebugLvl(functionName, 5, "Number of tags :[{0}]", tagListDelete != null ? tagListDelete.Count : 0);
            }
            // True when either step succeeds; with both lists empty neither step runs and the
            // result is false.
            return tagsAdded | tagsRemoved;
        }
        #endregion
    }
}
