/*
 * Records content guide audit entries through ContentGuideAuditDAL and builds user labels for
 * audit text. Initialize prepares the data layer only when content guides or the mobile app are
 * enabled in settings. AddContentGuideAudit fills a DTO with defaults and inserts it inside a
 * read-committed transaction, and GetAuditStringForUser formats a bracketed user tag.
 */
using System;
using System.Linq.Expressions;
using System.Transactions;

using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.BusinessLayer.Utils;

namespace ValtaTo.BusinessLayer
{
    public class ContentGuideAuditBL
    {

        #region Public Methods

        /// <summary>
        /// Initialize the ContentGuideAuditDAL
        /// </summary>
        public static void Initialize()
        {
            // The data layer is initialized only if either setting casts to true; any exception is
            // logged and then rethrown so the caller sees the failure.
            try
            {
                //content guide audit is controlled by SYSTEM CONFIGURATION settings
                if((bool)AppSettingBL.GetAppSettingValue("ContentGuideSupported", "No", true) 
                 || (bool)AppSettingBL.GetAppSettingValue("MobileAppEnabled", "No", true))
                    ContentGuideAuditDAL.Initialize();
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, "exception in ContentGuideAuditBL Initialize: ", "");
                throw exc;
            }
        }

        /// <summary>
        /// Add a content guide audit record
        /// </summary>
        /// <returns>Id of the audit record</returns>
        public static int AddContentGuideAudit(string userId, Helper.ContentGuideAuditType auditType, string auditMessage, string auditedOn, string source, string sessionid = null)
        {
            int id = -1;
            try
            {
                TransactionOptions txnOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();

                using (TransactionScope scope = new TransactionScope(
                           TransactionScopeOption.Required,
                           txnOptions))
                {
                    DateTime auditetime;
                    // A null or unparseable auditedOn, such as "abc", falls back to the current
                    // local time.
                    if(!DateTime.TryParse(auditedOn, out auditetime))
                    {
                        auditetime = DateTime.Now;
                    }

                    // A null or empty userId becomes "None"; only a null session id becomes
                    // "-internal-", so an empty one is stored as given.
                    DTO_ContentGuideAudit dto = new DTO_ContentGuideAudit()
                    {
                            UserId = userId.IsNullOrEmpty()?"None":userId,
                            SessionId = sessionid??"-internal-",
                            AuditType = auditType,
                            AuditedOn = auditetime,
                            AuditMessage = auditMessage,
                            Source = source
                    };
                    id = ContentGuideAuditDAL.AddContentGuideAudit(dto);
                    // Only a positive id commits; otherwise the scope is disposed without
                    // Complete, the insert rolls back, and that id is still returned.
                    if (id >= 1)
                    {
                        scope.Complete();
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc,"Content Guide Audit Module " + auditType.ToString(), "");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

            return id;
        }

        public static string GetAuditStringForUser(DTO_User userobject)
        {
            // For example, Id 7 with names Ann and Lee gives "[HLUser:7|Ann Lee]".
            if(userobject != null)
                return $"[HLUser:{userobject.Id}|{userobject.FirstName} {userobject.LastName}]";

            return $"[HLUser:{-1}|(Unknown - Check Security)]";
        }
        #endregion

    }
 }
