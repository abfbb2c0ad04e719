/*
 * Records audit entries and user activity, and registers the metadata and drill-through column
 * sets that describe activity, browser details and exceptions for the "System" type. Initialize
 * starts two background threads. One runs the metadata registration once. The other drains a
 * shared in-memory queue of activity records into the data layer in batches. AddAudit writes an
 * audit row inside a read-committed transaction and then enqueues a matching activity record. The
 * AddActivity overloads only enqueue, so activity rows reach storage later, when the logger thread
 * runs its next batch.
 */
using ValtaTo.CommonPlatform;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
namespace ValtaTo.BusinessLayer
{
    public class AuditBL
    {
        public const string ERR_ADD_AUDIT = "Add Audit not working";
        public const string ERR_ADD_PACSAUDIT = "Add Audit not working for PACS";
        /// <summary>
        /// Runs InsertMetadataEntries once; it is created only while this field is still null.
        /// </summary>
        public static Thread UpdateActivityMetadataThread;
        /// <summary>
        /// Runs ActivityLogger_Thread for the life of the process; like the metadata thread, it is
        /// created only while the field is null.
        /// </summary>
        static Thread ActivityLogger;
        /// <summary>
        /// Shared between every caller of AddActivity, which enqueues, and the single logger
        /// thread, which dequeues; it lives only in memory until a batch is written.
        /// </summary>
        protected static ConcurrentQueue<DTO_ActivityAudit> Activity_queue = new ConcurrentQueue<DTO_ActivityAudit>();
        /// <summary>
        /// Prepares the data layer through AuditDAL.Initialize before any thread starts, then
        /// starts each background thread whose field is still null, so a second call does not start
        /// a second pair. Any failure is logged and then rethrown to the caller.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                AuditDAL.Initialize();
                if (UpdateActivityMetadataThread == null)
                {
                    UpdateActivityMetadataThread = new Thread(InsertMetadataEntries);
                    UpdateActivityMetadataThread.Start();
                }
                if (ActivityLogger == null)
                {
                    ActivityLogger = new System.Threading.Thread(ActivityLogger_Thread);
                    ActivityLogger.Start();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in AuditBL Initialize: ");
                throw ex;
            }
        }
        /// <summary>
        /// Passes the relation straight to the data layer and returns whatever object it gives
        /// back.
        /// </summary>
        public static DTO_MetaDataTableRelation CreateMetaDataTableRelation(DTO_MetaDataTableRelation mdtr)
        {
            var rr = MetaDataDAL.create_metadataTableRelation(mdtr);
            return rr;
        }
        /*---------------create Metadataset and Metadata details for System Exception Details visualization---------------------*/
        public static Task CreateExceptionDetailsDrillthruSet(string mdtsHLSysType, string mdtsName, string mdtsFactGroupName, string mdtsDrillThruType, string mdtsFromTableQuery, byte mdtsisDefault, byte mdtsRenderMode)
        {
            MetaDataBL objMetaDataBL = new MetaDataBL();
            bool bCheckIfDataAlreadyExists = SchemaInitDAL.check_row_combo_exist("MetaDataDrillThruSet", "HLSysType", mdtsHLSysType, "FromTableQuery", mdtsFromTableQuery);
            if (bCheckIfDataAlreadyExists)
            {
                // Existence was checked on two columns, but the id is looked up by HLSysType
                // alone.
                int metaDataSetId = SchemaInitDAL.check_Id_DrillThruSet(mdtsHLSysType);
                InsertExceptionMetadataIntoDrillColumn(metaDataSetId);
            }
            else
            {
                DTO_MetadataDrillThruSet cd = new DTO_MetadataDrillThruSet();
                // The new id is computed here rather than by the database, so the same value is
                // used for the set and its columns.
                int MaxId = SchemaInitDAL.check_maxId_DrillThruSet() + 1;
                cd.Id = MaxId;
                cd.HLSysType = mdtsHLSysType;
                cd.Name = mdtsName;
                cd.FactGroupName = mdtsFactGroupName;
                cd.DrillThruType = mdtsDrillThruType;
                cd.FromTableQuery = mdtsFromTableQuery;
                cd.isDefault = mdtsisDefault;
                cd.RenderMode = mdtsRenderMode;
                cd.CreatedOn = DateTime.Now;
                cd.LastUpdatedOn = DateTime.Now;
                int aa = MetadataDrillThruBL.InsertNewMDS(cd);
                if (aa > 0)
                {
                    InsertExceptionMetadataIntoDrillColumn(MaxId);
                }
            }
            return Task.FromResult("created");
        }

        /// <summary>
        /// Entry point for the metadata thread started in Initialize; it runs the registration once
        /// and the thread then ends.
        /// </summary>
        public static void InsertMetadataEntries()
        {
            InsertMetadatadetailsForActivity();
        }
        /// <summary>
        /// Registers metadata entries for the "Activity" fact group against the Activity and
        /// dim_ActivityType tables, then the Activity table. It then registers the "BrowserDetails"
        /// group built on UserBrowserDetails and Users, and finally the browser-details table. The
        /// argument meanings belong to MetaDataBL.InsertMetadata; the values here are passed
        /// positionally.
        /// </summary>
        public static void InsertMetadatadetailsForActivity()
        {
            MetaDataBL.InsertMetadata("System", "Activity Count", Helper.HLDataType.Number, true, false,
                "Id", "Activity", null, false, null, null, "Activity");
            MetaDataBL.InsertMetadata("System", "Activity Type", Helper.HLDataType.Text, false, true,
                "ETLMatchValue", "dim_ActivityType", null, false, "ActivityType", "Activity", "Activity");
            MetaDataBL.InsertMetadata("System", "Activity Timestamp", Helper.HLDataType.DateTime, false, true,
                "AuditedOn", "Activity", null, false, null, null, "Activity");
            MetaDataBL.InsertMetadata("System", "Activity Message", Helper.HLDataType.BigText, false, true,
                "ActivityMessage", "Activity", null, false, null, null, "Activity");
            MetaDataBL.InsertMetadata("System", "Activity Duration", Helper.HLDataType.Decimal, true, true,
                "Dur_millis", "Activity", null, false, null, null, "Activity");
            MetaDataBL.InsertMetadata("System", "Activity Deployment Version", Helper.HLDataType.Text, false, true,
                "DeploymentVersion", "Activity", null, false, null, null, "Activity");

            MetaDataBL.InsertMetadataTableForActivity();

            /*............................For BrowserDetails.starts...................*/
            MetaDataBL.InsertMetadataTableRelation("UserBrowserDetails", "UserId", "Users");

            // This is the one BrowserDetails entry that reads from Users (DisplayName) and names
            // UserId and UserBrowserDetails, matching the relation registered just above.
            MetaDataBL.InsertMetadata("System", "Browser User", Helper.HLDataType.Text, true, true,
                "DisplayName", "Users", "BrowserDetails", true, "UserId", "UserBrowserDetails", "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser Data Created On", Helper.HLDataType.DateTime, false, true,
                "CreatedOn", "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser User Agent", Helper.HLDataType.Text, false, false, "UserAgent",
                "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser Details - Screen Resolution", Helper.HLDataType.Text, false, true,
                "ScreenResolution", "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser Name", Helper.HLDataType.Text, false, true, "BrowserName",
                "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser Major Version", Helper.HLDataType.Text, false, true,
                "BrowserMajorVersion", "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser Version", Helper.HLDataType.Text, false, true,
                "BrowserVersion", "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser OS Name", Helper.HLDataType.Text, false, true, "OSName",
                "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser OS Version", Helper.HLDataType.Text, false, true,
                "OSVersion", "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");
            MetaDataBL.InsertMetadata("System", "Browser Details - User Id", Helper.HLDataType.Text, false, true,
                "UserId", "UserBrowserDetails", "BrowserDetails", false, null, null, "BrowserDetails");

            UserActivityBL.InsertMetadataTableForBrowserDetails();
        }
        /*-------------------insert Exception metadataset for SYSTEM-------------*/
        public static void InsertExceptionMetadataIntoDrillColumn(int mdtsMetaDataDrillThruSetId)
        {
            List<DTO_MetadataDrillThruColumn> ddc = new List<DTO_MetadataDrillThruColumn>();
            // These keys are read by palette name; entries with these names are not registered in
            // this class.
            int mdtc_MetaDataId_Exception_User = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Exception User");
            int mdtc_MetaDataId_Exception_Date = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Exception Created On");
            int mdtc_MetaDataId_Exception_Count = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Exception Count");
            int mdtc_MetaDataId_Exception_Message = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Exception Message");
            int mdtc_MetaDataId_Exception_Details = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Exception Details");

            var ExceptionCount = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_Exception_Count, "Exception Count", 5, "Id");
            if (ExceptionCount != null)
            {
                ddc.Add(ExceptionCount);
                ExceptionCount = null;
            }
            var ExceptionUser = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_Exception_User, "Exception User", 10, "DisplayName");
            if (ExceptionUser != null)
            {
                ddc.Add(ExceptionUser);
                ExceptionUser = null;
            }
            var ExceptionCreatedOn = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_Exception_Date, "Exception Created On", 15, "ExceptionTime");
            if (ExceptionCreatedOn != null)
            {
                ddc.Add(ExceptionCreatedOn);
                ExceptionCreatedOn = null;
            }
            var ExceptionMessage = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_Exception_Message, "Exception Message", 20, "Exception_Message");
            if (ExceptionMessage != null)
            {
                ddc.Add(ExceptionMessage);
                ExceptionMessage = null;
            }
            var ExceptionDetails = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_Exception_Details, "Exception Details", 25, "Exception_Details");
            if (ExceptionDetails != null)
            {
                ddc.Add(ExceptionDetails);
                ExceptionDetails = null;
            }


            // The list is passed even when every column was skipped and it is empty.
            int k = MetadataDrillThruColumnBL.InsertMetadataDrillThruSetColumn(ddc, mdtsMetaDataDrillThruSetId);

        }
        /*------------End of generating metadataset for SYSTEM ------------*/


        /*---------------create Metadataset and Metadata details for System BrowserDetails visualization---------------------*/
        public static Task CreateBrowserDetailsDrillthruSet(string mdtsHLSysType, string mdtsName, string mdtsFactGroupName, string mdtsDrillThruType, string mdtsFromTableQuery, byte mdtsisDefault, byte mdtsRenderMode)
        {
            bool bCheckIfDataAlreadyExists = SchemaInitDAL.check_row_exist("MetaDataDrillThruSet", "Name", mdtsName);
            if (bCheckIfDataAlreadyExists)
            {
                int metaDataSetId = SchemaInitDAL.check_Id_DrillThruSet(mdtsHLSysType);
                InsertMetadataIntoDrillColumn(metaDataSetId);
            }
            else
            {
                DTO_MetadataDrillThruSet cd = new DTO_MetadataDrillThruSet();
                int MaxId = SchemaInitDAL.check_maxId_DrillThruSet() + 1;
                cd.Id = MaxId;
                cd.HLSysType = mdtsHLSysType;
                cd.Name = mdtsName;
                cd.FactGroupName = mdtsFactGroupName;
                cd.DrillThruType = mdtsDrillThruType;
                cd.FromTableQuery = mdtsFromTableQuery;
                cd.isDefault = mdtsisDefault;
                cd.RenderMode = mdtsRenderMode;
                cd.CreatedOn = DateTime.Now;
                cd.LastUpdatedOn = DateTime.Now;
                int aa = MetadataDrillThruBL.InsertNewMDS(cd);
                if (aa > 0)
                {
                    InsertMetadataIntoDrillColumn(MaxId);
                }
            }
            return Task.FromResult("created");

        }
        /*-------------------insert Browser metadataset for SYSTEM-------------*/
        public static void InsertMetadataIntoDrillColumn(int mdtsMetaDataDrillThruSetId)
        {
            List<DTO_MetadataDrillThruColumn> ddc = new List<DTO_MetadataDrillThruColumn>();
            int mdtc_MetaDataId_BrowserUserAgent = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser User Agent");
            int mdtc_MetaDataId_BrowserUser = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser User");
            int mdtc_MetaDataId_BrowserCreatedOn = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser Data Created On");
            int mdtc_MetaDataId_BrowserScreenResolution = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser Details - Screen Resolution");
            int mdtc_MetaDataId_BrowserName = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser Name");
            int mdtc_MetaDataId_BrowserVersion = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser Major Version");
            int mdtc_MetaDataId_BrowserMajorVersion = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser Version");
            int mdtc_MetaDataId_BrowserOSName = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser OS Name");
            int mdtc_MetaDataId_BrowserOSVersion = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser OS Version");
            int mdtc_MetaDataId_BrowserUserId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("System", "Browser Details - User Id");

            var BrowserUserAgent = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserUserAgent, "Browser User Agent", 5, "UserAgent");
            if (BrowserUserAgent != null)
            {
                ddc.Add(BrowserUserAgent);
                BrowserUserAgent = null;
            }
            var BrowserUser = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserUser, "Browser User", 10, "DisplayName");
            if (BrowserUser != null)
            {
                ddc.Add(BrowserUser);
                BrowserUser = null;
            }
            var browserCreatedOn = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserCreatedOn, "Browser Data Created On", 15, "CreatedOn");
            if (browserCreatedOn != null)
            {
                ddc.Add(browserCreatedOn);
                browserCreatedOn = null;
            }
            var browserScreenResolution = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserScreenResolution, "Browser Details - Screen Resolution", 20, "ScreenResolution");
            if (browserScreenResolution != null)
            {
                ddc.Add(browserScreenResolution);
                browserScreenResolution = null;
            }
            var browserName = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserName, "Browser Name", 25, "BrowserName");
            if (browserName != null)
            {
                ddc.Add(browserName);
                browserName = null;
            }
            var majorVersion = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserVersion, "Browser Major Version", 30, "BrowserMajorVersion");
            if (majorVersion != null)
            {
                ddc.Add(majorVersion);
                majorVersion = null;
            }
            var browserVersion = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserMajorVersion, "Browser Version", 35, "BrowserVersion");
            if (browserVersion != null)
            {
                ddc.Add(browserVersion);
                browserVersion = null;
            }
            var browserOSName = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserOSName, "Browser OS Name", 40, "OSName");
            if (browserOSName != null)
            {
                ddc.Add(browserOSName);
                browserOSName = null;
            }
            var browserOSVersion = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserOSVersion, "Browser OS Version", 45, "OSVersion");
            if (browserOSVersion != null)
            {
                ddc.Add(browserOSVersion);
                browserOSVersion = null;
            }
            var browserUserId = CreateMetadataDrillThruColumnObject(mdtsMetaDataDrillThruSetId, mdtc_MetaDataId_BrowserUserId, "Browser Details - User Id", 50, "UserId");
            if (browserUserId != null)
            {
                ddc.Add(browserUserId);
                browserUserId = null;
            }

            int k = MetadataDrillThruColumnBL.InsertMetadataDrillThruSetColumn(ddc, mdtsMetaDataDrillThruSetId);

        }
        /*------------End of generating metadataset for SYSTEM ------------*/

        public static DTO_MetadataDrillThruColumn CreateMetadataDrillThruColumnObject(int mdtcMetaDataDrillThruSetId, int mdtcMetaDataId, string mdtcFieldName, int mdtcDisplayOrder, string mdtcColumnName)
        {
            DTO_MetadataDrillThruColumn ddc = null;
            MetaDataBL metaobj = new MetaDataBL();
            bool ifMetadataTableNameExists = SchemaInitDAL.check_row_exist("MetaDataDrillThruSetColumn", "FieldName", mdtcFieldName);
            if (!ifMetadataTableNameExists)
            {
                ddc = new DTO_MetadataDrillThruColumn();
                ddc.MetaDataDrillThruSetId = mdtcMetaDataDrillThruSetId;
                ddc.MetaDataId = mdtcMetaDataId;
                ddc.FieldName = mdtcFieldName;
                ddc.DisplayOrder = mdtcDisplayOrder;
                ddc.ColumnName = mdtcColumnName;

            }
            return ddc;
        }
        /// <summary>
        /// Reads audit rows matching the filter, then records an "Audit trail accessed." audit.
        /// That audit is written only after the read succeeds. Failures are logged with the user's
        /// name and any proxy user name, then rethrown.
        /// </summary>
        public static List<DTO_AuditDetails> GetAuditData(DTO_AuditFilter filter, DTO_User userContext)
        {
            List<DTO_AuditDetails> auditList = new List<DTO_AuditDetails>();
            try
            {
                int userId = userContext.Id;
                AuditDAL objAuditDAL = new AuditDAL();
                auditList = objAuditDAL.GetAuditData(filter);
                // AddAudit catches its own exceptions, so a failed audit write does not stop the
                // list from being returned.
                AddAudit(userContext, AuditType.Audit, "Audit trail accessed.");
            }
            catch (Exception exp)
            {
                ErrorHandler.AppHandleError(exp, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return auditList;
        }
        /// <summary>
        /// Writes one audit row and returns the id from AuditDAL.AddAudit, or -1 when the message
        /// is empty or anything throws. Exceptions are logged and never rethrown. A null user is
        /// stored as user id -1, and a null session id as "-internal-".
        /// </summary>
        public static int AddAudit(DTO_User userObject, AuditType auditType, string auditMessage, string sessionid = null)
        {
            int auditId = -1;
            try
            {
                // The scope joins an ambient transaction if one exists (Required), so the audit
                // row commits with the caller's work.
                var obj = Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, obj))
                {
                    DTO_Audit dtoaudit = new DTO_Audit();
                    dtoaudit.UserId = userObject == null ? -1 : userObject.Id;
                    dtoaudit.SessionId = sessionid ?? "-internal-";
                    dtoaudit.AuditType = auditType;
                    // The IP comes from per-thread state, not from the user object, so it reflects
                    // whichever request is running on this thread.
                    dtoaudit.IPAddress = Helper.SafeToString(GlobalThreadStaticHandler.RemoteClientIpAddress);
                    // Proxy details are appended only when a proxy master name is present and the
                    // user is flagged as not the true user.
                    if (userObject != null && !string.IsNullOrEmpty(userObject.proxyMasterUserName) && !userObject.trueUser)
                    {
                        auditMessage = auditMessage + " | " + userObject.proxyMasterUserName + " is proxied as " + userObject.FullName;
                    }

                    // Truncation runs after the proxy suffix is appended, so a long message can
                    // lose the suffix. For example, a 1,650-character message keeps only its first
                    // 1,600 characters.
                    int truncateLength = 1600;
                    auditMessage = (!string.IsNullOrEmpty(auditMessage) && auditMessage.Length > truncateLength) ? auditMessage.Substring(0, truncateLength) : auditMessage;

                    dtoaudit.AuditMessage = auditMessage;
                    if (!String.IsNullOrEmpty(dtoaudit.AuditMessage))
                    {
                        // The activity record is queued only after the audit insert returns; if
                        // that insert throws, no activity is queued.
                        auditId = AuditDAL.AddAudit(dtoaudit);
                        var activity_code = MapAuditToActivity(auditType);
                        LogActivityInternal(dtoaudit.UserId, activity_code, dtoaudit.AuditMessage);
                    }
                    else
                    {
                        TracerHelper.Info("Auditmessage is empty");
                    }
                    // Complete is also reached on the empty-message path, where nothing was
                    // written.
                    scope.Complete();
                }

            }
            catch (Exception exp)
            {
                ErrorHandler.AppHandleError(exp, "Audit Module " + auditType.ToString() + "; message= " + auditMessage);
            }

            return auditId;
        }

        /// <summary>
        /// Waits for critical bootstrap, then pauses 300 ms and reads the build version once; every
        /// batch for the life of the thread is tagged with that version. Each pass re-reads the
        /// batch size (default 25) and dequeues up to that many records. It writes them in one call
        /// and sleeps 120,000 ms (2 minutes) unless the batch was full. For example, with 60 queued
        /// and a size of 25, passes write 25, 25 and 10, and the sleep follows the third.
        /// </summary>
        private static void ActivityLogger_Thread()
        {
            AppSettingBL.WaitForCriticalBootStrap();
            Thread.Sleep(300);
            string deployVersion = (string)AppSettingBL.GetCachedAppSetting("buildVersion");
            while (true)
            {
                try
                {
                    List<DTO_ActivityAudit> dtos = new List<DTO_ActivityAudit>();
                    DTO_ActivityAudit r = null;

                    int BulkInsertionDequeueCountForActivity = Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("BulkInsertionDequeueCountForActivity", "25", false));
                    // A null dequeued item is consumed but not counted, so it does not use up a
                    // batch slot.
                    while (dtos.Count < BulkInsertionDequeueCountForActivity && Activity_queue.TryDequeue(out r))
                    {
                        if (r != null)
                        {
                            dtos.Add(r);
                        }
                    }
                    if (dtos.Count > 0)
                        AuditDAL.AddActivity(dtos, deployVersion);

                    // A full batch means more may be waiting, so the loop goes straight to the
                    // next pass without sleeping.
                    if (dtos.Count < BulkInsertionDequeueCountForActivity)
                        Thread.Sleep(120000);
                }
                catch (Exception ex)
                {
                    ErrorHandler.AppHandleError(ex, "exception in activity logger thread: ");
                    // After any failure the thread sleeps 18,000,000 ms (5 hours). Records already
                    // dequeued into the failed batch are not put back on the queue.
                    Thread.Sleep(18000000);
                }
            }
        }
        /// <summary>
        /// This function add activity for logged in User
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="activityType"></param>
        /// <param name="message"></param>
        private static void LogActivityInternal(int Id, ActivityType activityType, string message
            )
        {
            try
            {
                // The async AddActivity has no await, so it finishes synchronously and the record
                // is on the queue before this call returns; the returned task is not observed.
                AddActivity(new DTO_ActivityAudit() { UserId = Id, ActivityType = activityType, ActivityMessage = message });
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Audit -> Activity logging failed");
            }
        }
        /// <summary>
        /// Matches the audit type to the activity type with the same member name, ignoring case.
        /// When no name matches, it returns the value -1 cast to ActivityType, which the activity
        /// record then carries.
        /// </summary>
        private static ActivityType MapAuditToActivity(AuditType auditType)
        {
            string activityName = auditType.ToString();
            if (Enum.TryParse(typeof(ActivityType), activityName, true, out var parsed))
            {
                return (ActivityType)parsed;
            }
            return (ActivityType)(-1);
        }
        /// <summary>
        /// Stamps the record with the current thread's remote client IP, replacing any IPAddress
        /// already set. It then enqueues the record for the logger thread and returns 1, or -1 if
        /// the enqueue throws. The returned value is not a stored row id, because storage happens
        /// later in a batch.
        /// </summary>
        public static async Task<int> AddActivity(DTO_ActivityAudit activityAudit)
        {
            int activityId = -1;
            activityAudit.IPAddress = Helper.SafeToString(GlobalThreadStaticHandler.RemoteClientIpAddress);

            try
            {
                Activity_queue.Enqueue(activityAudit);
                activityId = 1;
            }
            catch (Exception exp)
            {
                ErrorHandler.AppHandleError(exp, "Activity Module " + activityAudit.ActivityType.ToString().Replace("_", " "));
            }

            return activityId;
        }
        /// <summary>
        /// Builds an activity record with a fixed Id list of "0", the current local time and
        /// Available set to true. ApiActiveTime is the duration in milliseconds, so 1.5 seconds
        /// gives 1500, and it is 0 when no duration is given. The IPAddress set here is replaced
        /// inside AddActivity by the thread's remote client IP. The returned task is discarded.
        /// </summary>
        public static void AddActivity(string RemoteIPAddress, int Id, ActivityType API_Access, string auditmesg, TimeSpan? timeExecutedString = null)
        {
            string strIPAddress = string.Empty;
            strIPAddress = RemoteIPAddress;
            DTO_ActivityAudit d = new DTO_ActivityAudit()
            {
                Id = new List<string>() { "0" },
                UserId = Id,
                ActivityType = API_Access,
                AuditedOn = System.DateTime.Now,
                ActivityMessage = auditmesg,
                Available = true,
                IPAddress = strIPAddress,
                ApiActiveTime = timeExecutedString != null ? timeExecutedString.Value.TotalMilliseconds : 0
            };
            AddActivity(d);
        }

        public static bool CleanupActivityLogsTable()
        {
            // The age limit in days comes from the DeleteActivityLogsOlderThanDays setting,
            // default "30"; Convert.ToInt32 throws if the setting is not numeric.
            return AuditDAL.CleanupActivityLogsTable(Convert.ToInt32(AppSettingBL.GetAppSettingValue("DeleteActivityLogsOlderThanDays", "30", false)));
        }
        
        /// <summary>
        /// Formats a user tag such as "[HLUser:7|First Last]" for id 7; a null user gives id -1 and
        /// the text "(Unknown - Check Security)".
        /// </summary>
        public static string GetAuditStringForUser(DTO_User userobject)
        {
            if (userobject != null)
                return string.Format("[HLUser:{0}|{1}]", userobject.Id, userobject.FirstName + " " + userobject.LastName);
            else
                return string.Format("[HLUser:{0}|{1}]", -1, "(Unknown - Check Security)");    
        }
        /// <summary>
        /// Logout and SessionTerminated audits get a prefix holding the user's id, name and email,
        /// and the caller's addAudit object is changed in place. Every other type is recorded with
        /// its message unchanged. No session id is passed on, so the stored session is
        /// "-internal-". The result is AddAudit's id, or -1.
        /// </summary>
        public static int AuditExtendSessionorSignout(DTO_Audit addAudit, DTO_User userContext)
        {
            int auditReturn;
            if (addAudit.AuditType == AuditType.Logout || addAudit.AuditType == AuditType.SessionTerminated)
                addAudit.AuditMessage = string.Format("[HLUser:{0}|{1} {2}] ({3}) {4}", userContext.Id, userContext.FirstName, userContext.LastName, userContext.EmailAddress, addAudit.AuditMessage);
            auditReturn = AddAudit(userContext, addAudit.AuditType, addAudit.AuditMessage);
            return auditReturn;
        }
    }
}
