/*
 * Provides static operations behind a workload request manager: reading requests and their
 * comments, saving and soft-deleting requests, building lookup lists and sending e-mail notices.
 * Saves and deletions follow a fixed sequence: write the record inside a read-committed
 * transaction, then update the capacity model for the request, then write an audit entry. Start
 * and end times are converted from a named region's local time to UTC when saved, and back to that
 * region's time for notifications. AgeOfRequest turns creation times into short relative labels
 * for requests and comments alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;
using System.Transactions;
using ValtaTo.BusinessLayer.Utils;
using System.Threading.Tasks;

namespace ValtaTo.BusinessLayer
{
    public class WorkloadManagerBL
    {
        public static void Initialize(string moreinfo)
        {
            try
            {
                // The CapacityModeler setting is read here but its value is not kept.
                AppSettingBL.GetAppSettingValue("CapacityModeler", string.Empty);

                //Enable WorkloadRequestManager when needed
                if ((bool)AppSettingBL.GetAppSettingValue("WorkloadRequestManager", "false"))
                {
                    WorkloadManagerDAL.Initialize(moreinfo);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "exception in WorkloadManagerBL Initialize: ", "", "");
                // Failures are recorded through the application error handler before being
                // rethrown, so startup stops on a bad setting.
                throw e;
            }
        }

        public static List<DTO_PermittedSite> GetPermittedSites(DTO_User userObj)
        {
            // A location metadata id of -1 is the fallback when the LocationMetadata setting is
            // absent.
            int configureLocationMetadataId = (int)AppSettingBL.GetAppSettingValue("LocationMetadata", "-1");
            bool isLocationEmul = userObj.IsFeatureAllowed(Helper.HLOperation.ManageWLM_getPermittedSitesList);
            return WorkloadManagerDAL.GetPermittedSites(userObj, configureLocationMetadataId, isLocationEmul);
        }

        public static DTO_WorkLoadManagerConfigList getWorkloadManagerList()
        {
            DTO_WorkLoadManagerConfigList resp = new DTO_WorkLoadManagerConfigList();
            List<DTO_WlmStatus> statusList = WorkloadManagerDAL.GetWlmStatusList();
            List<DTO_WlmModality> modalityList = WorkloadManagerDAL.GetWlmModalityList();
            List<DTO_WlmPriorities> prioritiesList = WorkloadManagerDAL.GetPrioritiesList();
            List<DTO_WlmRequestType> requestTypeList = WorkloadManagerDAL.GetRequestTypeList();
            resp.StatusList = statusList;
            resp.Modalities = modalityList;
            resp.Priorities = prioritiesList;
            resp.RequestTypes = requestTypeList;
            // Exam types are always returned as an empty list rather than loaded.
            resp.EaxmTypes = new List<DTO_WlmExam_types>();
            return resp;
        }

        public static List<DTO_WorkloadRequest> GetWlmList(List<int> siteIds, int statusCode)
        {
            List<DTO_WorkloadRequest> resp = WorkloadManagerDAL.GetWlmList(siteIds, statusCode);
            if(resp != null && resp.Count > 0)
            {
                foreach (DTO_WorkloadRequest response in resp)
                {
                    // Each request gets its display age computed from its creation time; a null or
                    // empty list is returned as it came.
                    response.Age = AgeOfRequest((DateTime)response.ts_creationDateTime);
                }
            }
            return resp;
        }

        public static DTO_WorkloadRequest GetWlmRecord(int requestId)
        {
            DTO_WorkloadRequest resp = WorkloadManagerDAL.GetWlmRecord(requestId);
            if(resp != null)
            {
                resp.Age = AgeOfRequest((DateTime)resp.ts_creationDateTime);
            }
            return resp;
        }

        public static DTO_WorkloadRequest UpdateWlmRecord(DTO_WorkloadRequest post, DTO_User uc)
        {
            /* If there is a post.id then the record needs to be updated. If there is an ID is null or 0 then it is a new record. */
            var snapshot = GetWlmRecord(post.id);
            string Message = string.Empty;

            // Keeps the stored creation time when the request already exists; a request with no
            // stored record is stamped with the current local time.
            post.ts_creationDateTime = snapshot != null ? snapshot.ts_creationDateTime : DateTime.Now;
            post.ts_modificationDateTime = DateTime.Now;
            string startdatetimevalue = post.startingDate + " " + post.startingTime;
            string enddatetimevalue = post.endingDate + " " + post.endingTime;
            // Date and time strings are joined with a space and parsed with Convert.ToDateTime,
            // which follows the current culture, then shifted from the request's region to UTC.
            post.startingDateTime = Convert.ToDateTime(startdatetimevalue);
            post.startingDateTime = ConvertToUtc(post.startingDateTime, post.TZCode);
            post.endingDateTime = Convert.ToDateTime(enddatetimevalue);
            post.endingDateTime = ConvertToUtc(post.endingDateTime, post.TZCode);
            TransactionOptions transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            // The record is written in its own read-committed transaction, which commits before
            // the capacity model is touched.
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                WorkloadManagerDAL.UpdateWlmRecord(post);
                transactionScope.Complete();
            }
            TracerHelper.Info($"Starting capacity modeler - expected async", "Platform", "UpdateWlmRecord");
            // Runs after the commit so the capacity model reads the saved request; the log lines
            // around it expect the call to run asynchronously.
            WorkloadManagerDAL.UpdateCapacityModel(post.id);
            TracerHelper.Info($"Started capacity modeler - expected async", "Platform", "UpdateWlmRecord");
            // Pending requests get no audit entry; any other status is written using its enum
            // name, for example "<name> approved workload request 12" if the status is named
            // approved.
            if (post.requestStatus != (int)Helper.WLMStatus.pending)
            {
                Message = uc.FullName + " " + ((Helper.WLMStatus)post.requestStatus).ToString() + " workload request " + post.id.ToString();
                AuditBL.AddAudit(uc, AuditType.WorkLoadManager, Message);
                TracerHelper.Info(Message, "Platform", "UpdateWlmRecord");
            }
            if (!string.IsNullOrEmpty(post.comment))
            {
                // A comment is stored only when it is new or differs from the one on the stored
                // record, so resubmitting the same text does not add a duplicate.
                if (snapshot == null || snapshot.comment != post.comment) {
                    transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {
                        WorkloadManagerDAL.AddComment(post.id, uc.Id, post.comment);
                        transactionScope.Complete();                        
                    }
                }
            }
            DTO_WorkloadRequest response = null;
            // The record is reloaded so the caller sees stored values and a fresh age; for an id
            // of 0 or less the result is null.
            if (post.id > 0) {
                response = GetWlmRecord(post.id);
            }
            return response;
        }

        /// <summary>
        /// Maps region names to Windows time zone ids; several regions share one id, for example
        /// Puerto_Rico and Virgin_Islands both map to Atlantic Standard Time.
        /// </summary>
        public static string GetTimeZone(string region)
        {
            switch (region)
            {
                case "Atlantic": return "Atlantic Standard Time";
                case "Eastern": return "Eastern Standard Time";
                case "Central": return "Central Standard Time";
                case "Mountain": return "Mountain Standard Time";
                case "Arizona": return "US Mountain Standard Time";
                case "Pacific": return "Pacific Standard Time";
                case "Hawaii": return "Hawaiian Standard Time";
                case "Alaska": return "Alaskan Standard Time";
                case "Puerto_Rico": return "Atlantic Standard Time";
                case "Guam": return "West Pacific Standard Time";
                case "Manila": return "Singapore Standard Time";
                case "Philippines": return "Singapore Standard Time";
                case "Samoa": return "Samoa Standard Time";
                case "Virgin_Islands": return "Atlantic Standard Time";
                // This fallback is not a real zone id, so FindSystemTimeZoneById throws for any
                // unmapped region, including a null one.
                default: return "Unknown Time Zone";
            }
        }

        /// <summary>
        /// Treats the value as wall-clock time in the region's zone; a time that falls in a
        /// daylight-saving gap makes ConvertTimeToUtc throw.
        /// </summary>
        private static DateTime ConvertToUtc(DateTime localTime, string region) {
            TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZone(region));
            DateTime utcDateTime = TimeZoneInfo.ConvertTimeToUtc(localTime, timeZone);
            return utcDateTime;
        }
        
        public static string AgeOfRequest(DateTime CreationDate)
        {
            // Minutes are rounded with Math.Round, whose default rounds halves to the even number;
            // a creation time in the future gives a negative count and so "Now".
            int CalculateMinutes = (int)Math.Round((DateTime.Now - CreationDate).TotalMinutes);
            // The suffix "s" is added only for values of 2 or more, so 1 gives "1 hr ago".
            Func<int, string> calculatePlural = v => v >= 2 ? "s" : "";
            string Age = string.Empty;
            if (CalculateMinutes < 3) {
                return Age = "Now";
            } else if (CalculateMinutes < 60) { // If less than 60 minutes, stay in minutes
                return Age = CalculateMinutes.ToString() + " min" + calculatePlural(CalculateMinutes) + " ago";
            } else {
                // Hours are rounded from minutes: 90 minutes gives 1.5, rounded to 2, "2 hrs ago",
                // while 150 minutes gives 2.5, rounded to 2 as well.
                var CalculateHours = (int)Math.Round((double)CalculateMinutes / (double)60);
                if (CalculateHours < 24)
                { // If less than 24 hours, stay in hours
                    return Age = CalculateHours.ToString() + " hr" + calculatePlural(CalculateHours) + " ago";
                } else {
                    // Days are rounded from the already rounded hours; 1410 minutes is 23.5 hours,
                    // rounded to 24, which lands here as "1 day ago".
                    var CalculateDays = (int)Math.Round((double)CalculateHours / (double)24);
                    if (CalculateDays < 8)
                    { // If less than 8 days, stay in days
                        return Age = CalculateDays.ToString() + " day" + calculatePlural(CalculateDays) + " ago";
                    } else { // 8 days or more - no longer relative, resort to date
                        // Once the rounded day count reaches 8 the label becomes an absolute
                        // month/day/year date.
                        return Age = CreationDate.ToString("MM/dd/yy");
					}
                }
			}
        }

        /// <summary>
        /// Sends the notification synchronously on the calling thread, records any error, and
        /// returns an already completed task so callers can await it.
        /// </summary>
        public static Task SendWLMNotificationTask(string status, DTO_WorkloadRequest dto_WorkloadRequestObject, DTO_User userObject)
        {
            try
            {
                SendWLMNotification(status, dto_WorkloadRequestObject, userObject);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in SendWLMNotificationTask: ", "", "");
            }
            return Task.FromResult("sent");
        }

        private static void SendWLMNotification(string status, DTO_WorkloadRequest dto_WorkloadRequestObject, DTO_User userObject) {
            try
            {
                // Reloads the request by id so the e-mail shows stored values rather than the
                // posted ones.
                DTO_WorkloadRequest resultsRecord = GetWlmRecord(dto_WorkloadRequestObject.id);
                DTO_User actualRequester = UserBL.GetUserById(resultsRecord.actualRequesterId, false, false);
                DTO_User effectiveRequester = UserBL.GetUserById(resultsRecord.effectiveRequesterId, false, false);
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(GetTimeZone(resultsRecord.TZCode));
                // Stored times are UTC; they are converted back to the request's region so the
                // e-mail shows local start and end times.
                resultsRecord.startingDateTime = TimeZoneInfo.ConvertTimeFromUtc(resultsRecord.startingDateTime, timeZone);
                resultsRecord.endingDateTime = TimeZoneInfo.ConvertTimeFromUtc(resultsRecord.endingDateTime, timeZone);
                resultsRecord.priorityName = Helper.EnumParse<Helper.WLMPriority>(resultsRecord.priority, false).ToString();
                if (resultsRecord != null)
                {
                    var builder = new System.Text.StringBuilder();
                    builder.Append(string.Format("Your request has been <strong>{0}</strong>. Please find request details below:<br/><br/>", status));
                    // Builds an HTML table of the request details; values are inserted as they
                    // are, without HTML encoding.
                    builder.Append(string.Format(
                      "<table style=\"width:100 %\"><tr><td><strong>Request ID</strong></td><td>:</td><td>{0}</td></tr><tr><td><strong>Site</strong></td><td>:</td><td>{1}</td></tr><tr><td><strong>Priority</strong></td><td>:</td><td>{2}</td></tr><tr><td><strong>Requester</strong></td><td>:</td><td>{3}, {4}</td></tr><tr><td><strong>Start Date</strong></td><td>:</td><td>{5}</td></tr><tr><td><strong>End Date</strong></td><td>:</td><td>{6}</td></tr><tr><td><strong>Zone</strong></td><td>:</td><td>{7}</td></tr><tr><td><strong>Summary</strong></td><td>:</td><td>{8}</td></tr><tr><td><strong>Notes</strong></td><td>:</td><td>{9}</td></tr><tr><td><strong>Evaluated By</strong></td><td>:</td><td>{10}, {11}</td></tr></table>",
                      resultsRecord.id, resultsRecord.siteName, resultsRecord.priorityName, resultsRecord.effectiveRequesterLastName, resultsRecord.effectiveReqesterFirstName, resultsRecord.startingDateTime, resultsRecord.endingDateTime, resultsRecord.TZCode, resultsRecord.requestSummary, resultsRecord.comment, resultsRecord.ApproverLastName, resultsRecord.ApproverFirstName));
                    // Only the effective requester is e-mailed, and only when that user was found
                    // and has an e-mail address.
                    if (effectiveRequester != null && !string.IsNullOrEmpty(effectiveRequester.EmailAddress))
                        EmailNotificationBL.SendNotifications("Workload Manager Notification", "Workload Manager Notification", builder, effectiveRequester.EmailAddress, "Workload Manager Notification");
                }
            } catch (Exception ex) {
                TracerHelper.Error($"[Error] Failed to create notification. {ex.Message}", "Platform", "SendWLMNotification");
                ErrorHandler.AppHandleError(ex, "-create-notification-wlm", "", "");
            }
        }

        public static void DeleteWorkloadRecord(int requestId, DTO_User uc)
        {
            string Message = string.Empty;
            DTO_WorkloadRequest snapshot = WorkloadManagerDAL.GetWlmRecord(requestId);
            if(snapshot != null)
            {
                // Deletion is soft: the record is flagged as deleted and saved back through the
                // same update path used for edits.
                snapshot.isDeleted = true;
                snapshot.ts_modificationDateTime = DateTime.Now;
            }            
            TransactionOptions transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
            using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
            {
                WorkloadManagerDAL.UpdateWlmRecord(snapshot);
                transactionScope.Complete();                
                // The message is set only after the update returned and the scope was marked
                // complete.
                Message = string.Format("{0} deleted workload request {1}",uc.FullName, requestId.ToString());
            }

            if (!string.IsNullOrEmpty(Message))
            {
                AuditBL.AddAudit(uc, AuditType.WorkLoadManager, Message);
                TracerHelper.Info(Message, "Platform", "DeleteWorkloadRecord");
                // The capacity model is updated only after the deletion has been committed and
                // audited.
                WorkloadManagerDAL.UpdateCapacityModel(requestId);
            }
            else {
                Message = string.Format("{0} failed to delete workload request {1}", uc.FullName, requestId.ToString());
                AuditBL.AddAudit(uc, AuditType.WorkLoadManager, Message);
                TracerHelper.Info(Message, "Platform", "DeleteWorkloadRecord");
			}
        }

        public static List<DTO_wlmComment> GetWlmComments(int requestId) {
            List<DTO_wlmComment> resp = WorkloadManagerDAL.GetWlmComments(requestId);
            foreach (DTO_wlmComment response in resp) {
                // Comment ages use the same relative labels as request ages.
                response.Age = AgeOfRequest((DateTime)response.ts_creationDateTime);
            }
            return resp;
        }
    }
}
