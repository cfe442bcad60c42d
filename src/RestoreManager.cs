/*
 * Collects search result items from result pages into one restore request and, once the last page
 * arrives, submits that request to the scheduler together with a job header. Pages enter through
 * ResultPageUpdateHandler, which hands each item to AddItemsToRestore. A call with a null item is
 * the end signal: it fires OnBatchFilled, which runs RestoreBatchFilledHandler. That handler
 * builds the header with PrepareForRestore, submits through PerformRestore and folds the result
 * into the overall status. The pending list, its count and the latest job ID are instance state
 * shared by these steps, and nothing here takes a lock.
 */
using System;
using System.Text;
using DM2WebLib;
using DM2WebDB;
using DM2WebLib.Result_XML_Classes;
using SysaVan.Diagnostics;

namespace SysaVan
{

    public class RestoreManager
    {
        internal delegate void NotifyBatchFilled();
        
        /// <summary>
        /// Items gathered since the last submission. AddItemsToRestore creates it on first use and
        /// PerformRestore sets it back to null, so each submission starts a fresh list.
        /// </summary>
        private InsertPowerRstSearchPathReq restoreRequest;
       
        /// <summary>
        /// False when the timestamped restore path came back empty; ResultPageUpdateHandler then
        /// ignores every page.
        /// </summary>
        private bool isValidToRestore;

        private string restorePath;

        private string resultXMLFolder;

        // The user logged on to the current session.
        private string logonUserGUID;

        /// <summary>
        /// Copies the pending list's item count after each AddItemsToRestore call.
        /// ResultPageUpdateHandler checks it on the last page to decide whether there is anything
        /// to submit.
        /// </summary>
        private int batchSize;

        /// <summary>
        /// The scheduler call fills this through a ref parameter, and it is only used in the log
        /// message afterwards.
        /// </summary>
        private int currentJobID;

        private CVSearchAndDBParams m_Params;

        /// <summary>
        /// Left null when there is no restore path, which makes OnBatchFilled do nothing.
        /// </summary>
        private NotifyBatchFilled batchFilledHandler;
        
        public RestoreManager(CVSearchAndDBParams p_Params)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();

            m_Params = p_Params;
            // Passes the connection strings, staging path, client host name and focus from the
            // parameters to dmConf before the rest of the constructor runs.
            dmConf.SetDBInfo(m_Params.CSConnectionString, m_Params.DM2ConnectionString, m_Params.DM2StagingPath, m_Params.DM2WebClientHostName, m_Params.Focus);
            logonUserGUID = m_Params.UserGUID;
            restorePath = m_Params.RestoreFolder;
            // The restore destination is the subdirectory returned here, not the configured folder
            // itself; an empty result disables restore below.
            restorePath = Utils.CreateTimeStampedSubDirectory(restorePath);
            resultXMLFolder = m_Params.ResultXMLFolder;
            batchSize = 0;

            // Overall status starts true and is only ever ANDed with each job's status, so one
            // failed submission leaves it false from then on. The else branch also sets it false
            // when restore is disabled.
            CurrentRestoreJobStatus = false;
            OverallRestoreJobStatus = true;

            if (string.IsNullOrEmpty(restorePath) == false)
            {
                batchFilledHandler = RestoreBatchFilledHandler;
                isValidToRestore = true;
            }
            else
            {
                isValidToRestore = false;
                OverallRestoreJobStatus = false;
                Logger.instance().DebugLvl(methodName, 2, "RestorePath unspecified!!, If Restore was specified, will not be performed.");
            }
        }

        public bool CurrentRestoreJobStatus
        {
            get;
            set;
        }

        public bool OverallRestoreJobStatus
        {
            get;
            set;
        }
        /// <summary>
        /// Submits the accumulated items as one job. For example, if the header is built but the
        /// scheduler returns false, CurrentRestoreJobStatus is false and OverallRestoreJobStatus
        /// becomes false, even if earlier jobs succeeded.
        /// </summary>
        private void RestoreBatchFilledHandler()
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();
            StartPowerRstSearchReq startRestore = PrepareForRestore();
            CurrentRestoreJobStatus = PerformRestore(startRestore);

            OverallRestoreJobStatus = OverallRestoreJobStatus && CurrentRestoreJobStatus;

            StringBuilder lstr_msg = new StringBuilder();
            lstr_msg.AppendFormat("Current Restore Job id:[{0}]", currentJobID);
            Logger.instance().DebugLvl(methodName, 2, lstr_msg.ToString(), CurrentRestoreJobStatus);
            lstr_msg = null;
        }
        
        /// <summary>
        /// Returns false without calling the scheduler when the header is null. It also returns
        /// false when submission throws, since stat keeps its initial value.
        /// </summary>
        private bool PerformRestore(StartPowerRstSearchReq startRstSearch)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();
            bool stat = false;
          
            try
            {
                if (startRstSearch != null)
                {
                    int retCode = 0;
                    Logger.instance().DebugLvl(methodName, 2, " Submitting Restore job to Scheduler ");
                   
                    dmSchedule lobj_sched = new dmSchedule();

                   // Sends the pending item list and the header together. The scheduler fills
                   // currentJobID and retCode through ref, and retCode is not examined here.
                   stat = lobj_sched.SubmitRestoreToScheduler(logonUserGUID, 
                                                               restoreRequest, 
                                                               startRstSearch,
                                                               ref currentJobID,
                                                               ref retCode,
                                                               true);
                }
            }
            catch(Exception expn)
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendFormat("Restore Job Submission failed due to{0}", expn.Message);
                Logger.instance().DebugLvl(methodName, 1, errorMessage.ToString());
                errorMessage = null;
                        
            }

            // Runs on every path, success or not, so items from a failed or skipped submission are
            // dropped rather than carried into the next batch.
            restoreRequest = null;

            Logger.instance().DebugLvl(methodName, 2, "Restore Job Submission to Scheduler", stat);
            
            return stat;
        }

        /// <summary>
        /// Going through the delegate field lets a manager with no restore path skip submission
        /// without further checks.
        /// </summary>
        private void  OnBatchFilled()
        {
            if(batchFilledHandler != null)
            {
                batchFilledHandler();
            }
        }

        /// <summary>
        /// Builds the job header that goes with the restore item list. Any exception is logged and
        /// leaves a null request.
        /// </summary>
        public StartPowerRstSearchReq PrepareForRestore()
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();
            Logger.instance().DebugLvl(methodName, 3, "Beginning Preparation for Restore");

            StartPowerRstSearchReq startRstRequest = null;

            try
            {
                
                startRstRequest = new StartPowerRstSearchReq();
                // The extended option, application type and a zero backup set ID are the same for
                // every request. Only the destination path, client and user names come from this
                // instance.
                startRstRequest.extendedOpts = dmSchedConst.pwSearchToFSEmail;

                startRstRequest.destPath = restorePath;

                startRstRequest.appType = dmAppConsts.Attach;
                startRstRequest.backupSetId = 0;

                string clientName = m_Params.Host;
                int clientID = 0;
                dmClient l_dmClient = new dmClient();
                // Looks up the client ID from m_Params.Host. The ID is passed by ref, so it stays
                // 0 if the call does not set it.
                l_dmClient.GetClient(ref clientName, ref clientID);

                // Source and destination use the same client ID, so the restore lands on the
                // client that m_Params.Host names.
                startRstRequest.srcClientId = startRstRequest.destClientId = (uint)clientID;
                startRstRequest.netUserName = dmConf.getRestoreFolderPathUsername();
                startRstRequest.netUserPswd = dmConf.getRestoreFolderPathPassword();
                startRstRequest.userName = m_Params.User;
            }
            catch (Exception expn)
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendFormat(" Restore Preparation failed due to [{0}].", expn.Message);
                Logger.instance().DebugLvl(methodName, 1, errorMessage.ToString());
                errorMessage = null;
                startRstRequest = null;
            }


            return startRstRequest;
        }

        /// <summary>
        /// Returns the EMail node nested under the item's AppTypeSpecific node. It returns null
        /// when the item or either node is missing, and a null result makes AddItemsToRestore treat
        /// the item as an ordinary file.
        /// </summary>
        private static EMail GetEmailNode(ResultItem item)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();
            if (item == null)
            {
                Logger.instance().DebugLvl(methodName, 2, "Null ResultItem obj");
                return null;
            }
            AppTypeSpecific lobj_AppTypeSpecific = (AppTypeSpecific)item.GetNode(typeof(AppTypeSpecific).ToString());
            if (lobj_AppTypeSpecific == null)
            {
                Logger.instance().DebugLvl(methodName, 2, "Null AppTypeSpecific obj");
                return null;
            }

            EMail lobj_EMail = (EMail)lobj_AppTypeSpecific.GetNode(typeof(EMail).ToString());
            
            return lobj_EMail;
        }
        /// <summary>
        /// Appends one item to the pending list, or, given a null item, signals the end of input.
        /// For example, after three items a null call logs "Added [3]items" and fires
        /// OnBatchFilled. A null call on an empty list only creates the list.
        /// </summary>
        private void AddItemsToRestore(ResultItem itemToRestore)
        {
            string methodName = MethodTrace.GetFullyQualifiedMethodName();

            if (restoreRequest == null)
            {
                restoreRequest = new InsertPowerRstSearchPathReq();
            }

            if (itemToRestore != null)
            {
                EMail emailNode = GetEmailNode(itemToRestore);
                string appFilePath = string.Empty;
                string resultFilePath = itemToRestore.FilePath;

                // For email items the restore path is the item's file name and the application
                // path comes from the email's Links. Other items use FilePath and an empty
                // application path.
                if (emailNode != null)
                {
                    appFilePath = emailNode.Links;
                    resultFilePath = itemToRestore.FileName;
                }
                
                PowerRstSearchItem restoreItem = new PowerRstSearchItem(0,
                                                                                0,
                                                                                itemToRestore.CommCellNo,
                                                                                itemToRestore.AppType,
                                                                                itemToRestore.AppId,
                                                                                (int)itemToRestore.AFileId,
                                                                                (Int64)itemToRestore.AFileOffset,
                                                                                resultFilePath,
                                                                                appFilePath);

                restoreRequest.AddRestoreItem(restoreItem);
            }
            batchSize = restoreRequest.RestoreItemCount;
            
            // Only a null item triggers submission, so items keep accumulating across pages until
            // the end signal.
            if (itemToRestore == null && restoreRequest.RestoreItemCount > 0 )
            {
                StringBuilder restoreCountStr = new StringBuilder();

                restoreCountStr.AppendFormat(" Added [{0}]items to List of PowerRstSearchItem ", restoreRequest.RestoreItemCount.ToString());
                Logger.instance().DebugLvl(methodName, 1, restoreCountStr.ToString());
                restoreCountStr = null;

                OnBatchFilled();
            }
        }
        /// <summary>
        /// Takes a page and a last-page flag, the same pair ResultsReader passes to its registered
        /// listeners. A null page adds nothing, but a true last-page flag still submits what
        /// earlier pages gathered. This covers the null last page ResultsReader sends after a
        /// failed file.
        /// </summary>
        public void ResultPageUpdateHandler(IdmResultSetBase resultPage, bool isLastPage)
        {
            if (isValidToRestore == true )
            {
                if(resultPage != null )
                {
                    ResultItems resultItems = (ResultItems)resultPage.GetNode(typeof(ResultItems).ToString());
                
                    if(resultItems != null)
                    {
                        foreach (IdmResultSetBase item in resultItems.GetNodeList(typeof(ResultItem).ToString()))
                        {
                            ResultItem resultItem = item as ResultItem;
                            AddItemsToRestore(resultItem);
                        }
                    }

                }
            
                if (isLastPage == true)
                {
                    // Skips the end signal when no item was ever added, so an empty result set
                    // submits no job.
                    if (batchSize > 0)
                    {
                        AddItemsToRestore(null);
                    }
                }       
            }         
        }    
    }
}
