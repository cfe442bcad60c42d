/*
 * Reads every XML file in the configured result folder, parses each into a result page and pushes
 * the pages, with a last-page flag, to registered listeners. WalkResults drives the walk,
 * TransformXMLToResultPage parses one file, and OnResultPageFetch invokes the listener delegate.
 * Pages are pushed as they are parsed and are not queued, so listeners must be registered before
 * the walk. A walk ends with one notification flagged as last, either the final parsed page or a
 * null page. The exception is a missing folder or one with no XML files, where nothing is sent.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using SysaVan.Diagnostics;
using DM2WebLib;
using DM2WebLib.Result_XML_Classes;

namespace SysaVan
{
    
    public class ResultsReader
    {
        private CVSearchAndDBParams m_Params;
        /// <summary>
        /// Multicast delegate holding every registered listener. It is null when there are none,
        /// which OnResultPageFetch allows for.
        /// </summary>
        private Utils.ResultPageFetchNotification ResPageNotfnPublisher;

        private IdmResultSetBase currentResultPage;

        private string resultXMLPath;

        /// <summary>
        /// Counts only pages that parsed successfully; when a file fails, the walk flags the last
        /// page itself once all files are read.
        /// </summary>
        private int currResultPageCount;

        /// <summary>
        /// Set from the file count at the start of a walk. After each successful parse it is
        /// compared with currResultPageCount to decide the last-page flag.
        /// </summary>
        private int totalPageCount;

        public ResultsReader(CVSearchAndDBParams p_Params)
        {
            m_Params = p_Params;
            resultXMLPath = m_Params.ResultXMLFolder;
            currResultPageCount = 0;
            currentResultPage = null;
        }

        /// <summary>
        /// Adds the listener to the multicast delegate. Registering the same method twice makes it
        /// run twice per page.
        /// </summary>
        public void RegisterForResultPageNotification(Utils.ResultPageFetchNotification resPageNotfn)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();
            StringBuilder logMsg = new StringBuilder();

            logMsg.AppendFormat(" Registering For Result Page Notification using [{0}].", resPageNotfn.Method.Name);
            Logger.instance().DebugLvl(methodName, 3, logMsg.ToString());
            logMsg = null;

            if (resPageNotfn != null)
            {              
                if (ResPageNotfnPublisher == null)
                {
                    ResPageNotfnPublisher = resPageNotfn;
                }
                else
                {
                    ResPageNotfnPublisher += resPageNotfn;
                }
            }
        }

        /// <summary>
        /// Removes the most recently added occurrence of the delegate. Once none remain, the field
        /// is null and pages go to nobody.
        /// </summary>
        public void UnregisterForResultPageNotification(Utils.ResultPageFetchNotification resPageNotfcn)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();
            StringBuilder logMsg = new StringBuilder();

            logMsg.AppendFormat(" UnRegistering {0}From Result Page Notification ", resPageNotfcn.Method.Name);
            Logger.instance().DebugLvl(methodName, 3, logMsg.ToString());
            logMsg = null;

            if (ResPageNotfnPublisher != null)
            {
                ResPageNotfnPublisher -= resPageNotfcn;
            }
        }

        /// <summary>
        /// Returns true once the folder exists and its files have been read, even if some failed to
        /// parse. It returns false for a missing folder or any exception escaping the loop, such as
        /// a file that cannot be opened.
        /// </summary>
        public bool WalkResults()
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();

            bool walkresults = false;

            Logger.instance().DebugLvl(methodName, 3, "Beginning Results XML Directory Walking");

            try
            {
                DirectoryInfo xmlResultsDir = new DirectoryInfo(resultXMLPath);

                if (xmlResultsDir.Exists == true)
                {
                    // GetFiles gives no ordering guarantee, so pages reach listeners in whatever
                    // order the file system lists them.
                    FileInfo[] xmlFileInfos = xmlResultsDir.GetFiles("*.xml");
                    // The total includes files that may later fail to parse. If any file fails,
                    // currResultPageCount never reaches this total, so a null last page is sent after
                    // the loop.
                    totalPageCount = xmlFileInfos.Length;

                    if (xmlFileInfos.Length != 0)
                    {
                        foreach (FileInfo xmlFileInfo in xmlFileInfos)
                        {
                            if (xmlFileInfo != null)
                            {
                                using (FileStream xmlFileStream = xmlFileInfo.OpenRead())
                                {
                                    StringBuilder lstr_msg = new StringBuilder();
                                    lstr_msg.AppendFormat("Results XML File read was \n{0}\n ", xmlFileInfo.FullName);
                                    Logger.instance().DebugLvl(methodName, 3, lstr_msg.ToString());
                                    lstr_msg = null;
                                    TransformXMLToResultPage(xmlFileStream);
                                }
                            }
                        }
                        

                        // Example: with three files where the second fails to parse, pages one and
                        // three go out with a false flag because the count reaches only 2. This
                        // branch then sends a null page flagged as last.
                        if (currResultPageCount != totalPageCount)
                        {
                            totalPageCount = currResultPageCount;
                            OnResultPageFetch(null, true);
                        }
                    }

                    walkresults = true;
                }

            }
            catch (Exception ex)
            {
                StringBuilder lstr_msg = new StringBuilder();
                lstr_msg.AppendFormat(" Results walking failed with error [{0}]. ", ex.Message);
                Logger.instance().DebugLvl(methodName, 1, lstr_msg.ToString());
                lstr_msg = null;
                // Aligns the counts and sends a null last page so listeners still get their end
                // signal after a failure.
                totalPageCount = currResultPageCount;
                currentResultPage = null;
                OnResultPageFetch(currentResultPage, true);
            }

            Logger.instance().DebugLvl(methodName, 2, "Results XML Directory Walking", walkresults);

            return walkresults;
        }

        /// <summary>
        /// Loads the file into an XmlDocument and writes it back out as a string for
        /// ResultSet.ParseXML. Listeners are notified only when parsing succeeds; load errors and
        /// parse failures are logged and leave the page count unchanged.
        /// </summary>
        private void TransformXMLToResultPage(FileStream xmlFileStream)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();

            if (xmlFileStream != null)
            {
                try
                {
                    XmlDocument xmlResultDoc = new XmlDocument();
                    xmlResultDoc.Load(xmlFileStream);

                    StringWriter strWriter = new StringWriter();
                    XmlTextWriter xmlWriter = new XmlTextWriter(strWriter);
                    xmlResultDoc.WriteTo(xmlWriter);

                    string xmlResult = strWriter.ToString();

                    StringBuilder lstr_msg = new StringBuilder();
                    lstr_msg.AppendFormat("Results XML from result File [{0}] [{1}].", xmlFileStream.Name, xmlResult);
                    Logger.instance().DebugLvl(methodName,5, lstr_msg.ToString());
                    lstr_msg = null;

                    if (string.IsNullOrEmpty(xmlResult) == false)
                    {
                        ResultSet resultPage = new ResultSet();   

                        bool parsestatus = resultPage.ParseXML(xmlResult);

                        if ( parsestatus  == true)
                        {   
                            bool isLast = false;

                            // Keeps a reference to the latest parsed page; only WalkResults's
                            // catch block clears it.
                            currentResultPage = resultPage;
                            currResultPageCount++;

                            if(totalPageCount == currResultPageCount)
                            {
                                isLast = true;
                            }

                            // A listener exception thrown here is caught by this method's catch
                            // after the page has already been counted.
                            OnResultPageFetch(resultPage,isLast);
                        }
                        else
                        {
                            lstr_msg = new StringBuilder();
                            lstr_msg.AppendFormat("Results XML Parsing from result XML File:[{0}] FAILED ", xmlFileStream.Name);
                            Logger.instance().DebugLvl(methodName, 2, lstr_msg.ToString());
                            lstr_msg = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    StringBuilder lstr_msg = new StringBuilder();
                    lstr_msg.AppendFormat("Transforming XML File {0} to ResultItem Failed due to [{1}].", xmlFileStream.Name, ex.Message);
                    Logger.instance().DebugLvl(methodName, 2, lstr_msg.ToString());
                    lstr_msg = null;
                }
            }
        }
        /// <summary>
        /// Invokes every registered listener in registration order with the page and its flag.
        /// </summary>
        private void OnResultPageFetch(IdmResultSetBase currResultPage, bool isLastPage)
        {
            
            // Nothing to do when no listener is registered.
            ResPageNotfnPublisher?.Invoke(currResultPage, isLastPage);
        }

    }
}
