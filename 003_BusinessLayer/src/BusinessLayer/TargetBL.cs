/*
 * Saves and deletes measure targets for visual units, either as a preset (default) target shared
 * by the report or as a personalized target for one user. A save request becomes a DTO_Target, is
 * validated, and is then written through TargetDAL inside one read-committed transaction. Audit
 * entries and trace lines are written only after that transaction completes. Preset changes also
 * create an account-owner notification that carries the old and new target text. Initialize stores
 * the default database name and creates the targets schema through SchemaInitDAL.
 */
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    public class TargetBL
    {
        public const string ERR_TARGET_DATA_NOT_SAVED = "TARGET DATA NOT SAVED";
        public const string ERR_TARGET_NOT_VALID = "TARGET DATA NOT VALID";
        public const string ERR_ADD_ATLEAST_ONE_FILTER = "PLEASE ADD ATLEAST ONE FILTER";
        /// <summary>
        /// Maps each error-code constant above to the hint text shown to the user. The keys are the
        /// constant values themselves, so editing a constant also changes its lookup key.
        /// </summary>
        public static Dictionary<String, String> Validation_err_message_hints = new Dictionary<string, string>()
        {
            {TargetBL.ERR_TARGET_DATA_NOT_SAVED,"Could not save the Visual Unit Target, unexpected error occoured."},
            {TargetBL.ERR_TARGET_NOT_VALID,"The given target details has some invalid data. Please correct."},
            {TargetBL.ERR_ADD_ATLEAST_ONE_FILTER,"Please add at least one filter, typically with a date range, such as Date of Service."}
        };
        private static string defaultDatabase = null;

        public TargetBL()
        {
        }

        /// <summary>
        /// Stores the default database name and then creates the targets schema. Any failure is
        /// logged and rethrown, so the caller sees initialization fail.
        /// </summary>
        public static void Initialize(String defaultDatabase)
        {
            try
            {
                TargetBL.defaultDatabase = defaultDatabase;
                SchemaInitDAL.Initialize_TargetsSchema();
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in TargetBL Initialize: ");
                throw ex;
            }
        }

        /// <summary>
        /// Adds one result to the given collection for each rule that is broken, then returns that
        /// same collection for the caller to check IsValid. A missing value arrives here as -1, so
        /// it fails the first rule.
        /// </summary>
        private static ValidationResults Validate_SaveTarget(DTO_Target DTOTarget, ValidationResults results)
        {
            if (DTOTarget.TargetValue < 0)
            {
                results.AddResult(new ValidationResult("Target value is either missing or incorrect.", null, "InvalidTargetDataSupplied", "InvalidTargetDataSupplied", null));
            }

            // Only Input, Benchmark and Reference are accepted; any other parsed type value adds
            // an error.
            if (DTOTarget.TargetType != Helper.TargetType.Input && DTOTarget.TargetType != Helper.TargetType.Benchmark && DTOTarget.TargetType != Helper.TargetType.Reference)
            {
                results.AddResult(new ValidationResult("Target type is incorrect.", null, "InvalidTargetDataSupplied", "InvalidTargetDataSupplied", null));
            }

            // The value is rounded to a whole number with invariant culture before its characters
            // are counted. For example, 1234.6 becomes "1235" (4 characters) and passes, while
            // 12345678901 gives 11 characters and fails. A fractional part therefore never counts
            // toward the limit.
            var strTargetValue = DTOTarget.TargetValue.ToString("0", CultureInfo.InvariantCulture);
            if (strTargetValue.Length > 10)
            {
                results.AddResult(new ValidationResult(" The target value should not exceed 10 digits.Please enter a valid value.", null, "InvalidTargetDataSupplied", "InvalidTargetDataSupplied", null));
            }

            return results;
        }

        /// <summary>
        /// Creates, updates or replaces a target for one visual unit measure and returns the new
        /// target id with a toast message. When validation fails, the messages are returned in
        /// MessageResults and no target is written. Any exception is logged, added to the response
        /// and rethrown.
        /// </summary>
        public static Response_SaveVUTarget SaveVUTarget(Request_SaveVUTarget request, DTO_User userContext, Helper.HLDataType dataType, bool isRemoveTarget = false)
        {
            var response = new Response_SaveVUTarget();

            //Invalidate the visual unit object from cache- Start 
            VisualUnitDAL.DeCacheVisualUnit(request.VisualUnitId);
            //Invalidate the visual unit object from cache- End

            try
            {
                Int32 userId = userContext.Id;
                String auditMessage = String.Empty;
                String toastMessage = String.Empty;
                Int32 defaultTargetId = request.DefaultTargetId;
                Int32 userTargetId = request.UserTargetId;

                DTO_Target DTOTarget = new DTO_Target();
                DTOTarget.TargetType = Helper.EnumParse<Helper.TargetType>(request.TargetType);
                // A null request value becomes -1 so that the non-negative rule in
                // Validate_SaveTarget reports it as missing or incorrect.
                DTOTarget.TargetValue = request.TargetValue.HasValue ? request.TargetValue.Value : -1;
                DTOTarget.TargetInputType = request.TargetInputType;

                var validationResults = Validate_SaveTarget(DTOTarget, new ValidationResults());
                if (validationResults.IsValid == true)
                {
                    Helper.HLAggregateFunction aggregateFunction = Helper.EnumParse<Helper.HLAggregateFunction>(request.AggregateFunction);
                    String typeOfTarget = "USER";

                    // A preset (DEFAULT) write needs both the EnableEditTarget feature and
                    // changePreset. Without the feature, changePreset is ignored here and the save
                    // is personalized.
                    if (userContext.IsFeatureAllowed(Helper.HLOperation.EnableEditTarget))
                    {
                        typeOfTarget = request.changePreset == true ? "DEFAULT" : "USER";
                    }

                    var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    // All target and mapping writes below share this scope. If anything throws
                    // before Complete, the scope is disposed uncompleted and every write in it
                    // rolls back.
                    using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {
                        var targetDAL = new TargetDAL();
                        if (typeOfTarget == "DEFAULT")//Create/update Default target
                        {
                            // A positive defaultTargetId means a preset target row already exists
                            // and is updated in place. Otherwise a new row is inserted and linked
                            // to the visual unit.
                            if (defaultTargetId > 0)
                            {
                                // The stored target is read before UpdateTarget so that the audit
                                // text can show its previous value, formatted for dataType.
                                DTO_Target oldTarget = new DTO_Target();
                                DTO_Target target = new DTO_Target();
                                target = targetDAL.GetTargetInfo(defaultTargetId);
                                oldTarget.TargetInputType = target.TargetInputType;

                                oldTarget.TargetValue = (float)target.TargetValue;
                                oldTarget.TargetType = Helper.EnumParse<Helper.TargetType>(target.TargetType);
                                float inputValue = NotificationBL_New.GetInputValue(oldTarget);

                                string oldTargetValue = Helper.getDisplayRubricValue(dataType, inputValue);

                                DTOTarget.Id = defaultTargetId;
                                targetDAL.UpdateTarget(DTOTarget);
                                response.targetId = defaultTargetId;

                                var newTarget = new DTO_Target();
                                newTarget = targetDAL.GetTargetInfo(defaultTargetId);
                                // The new display value is taken from the incoming DTOTarget,
                                // while the type text comes from the row that is re-read after the
                                // update.
                                inputValue = NotificationBL_New.GetInputValue(DTOTarget);
                                string newTargetValue = Helper.getDisplayRubricValue(dataType, inputValue);

                                string oldTargetText = BusinessLayer.RunVUBL.RunVisualUnitBase.GetVisualUnitTargetTypeText(Helper.EnumParse<Helper.TargetType>(target.TargetType), oldTargetValue);
                                string newTargetText = BusinessLayer.RunVUBL.RunVisualUnitBase.GetVisualUnitTargetTypeText(Helper.EnumParse<Helper.TargetType>(newTarget.TargetType), newTargetValue);
                                
                                //User 'xxx' has updated Preset Global measure target from 'xxx' to 'xxx' for the report '{0}' 
                                auditMessage = string.Format("User '{0}' has updated Preset Global measure target from '{1}' to '{2}' for the report '{3}' ", UserBL.GetUserById(userId).FullName, oldTargetText, newTargetText, VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name);
                                
                                // Preset updates notify the account owner. The notification
                                // expires seven days after it is created, and its message is the
                                // audit text.
                                NotificationDAL_New _notificationDAL = new NotificationDAL_New();
                                var notification = new DTO_NewNotification();
                                notification.ObjectId = request.VisualUnitId;
                                notification.ObjectType = Helper.NotificationObjectType.MEASUREDEFINITION;
                                notification.Action = Helper.NotificationAction.UPDATE;
                                notification.CreatedOn = DateTime.Now;
                                notification.UpdatedOn = notification.CreatedOn;
                                notification.ExpiredBy = DateTime.Now.AddDays(7);
                                notification.IssuerId = userId;
                                notification.RecipientId = 1;
                                notification.RecipientType = Helper.NotificationRecipientType.Account_Owner;
                                notification.Message = auditMessage;

                                _notificationDAL.CreateNewNotification(notification);
                                toastMessage = String.Format("Preset global measure target is updated successfully for the report '{0}' by the user '{1}'",VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name, UserBL.GetUserById(userId).FullName);
                            }
                            else
                            {
                                // InsertTarget returns the new row id. That id becomes both the
                                // visual unit's preset target link and the target id in the
                                // response.
                                defaultTargetId = targetDAL.InsertTarget(DTOTarget);
                                TargetDAL.UpdateVisualUnitTarget(request.VisualUnitId, request.MetaDataId, request.AggregateFunction, defaultTargetId,request.SubVisualUnitId);
                                response.targetId = defaultTargetId;
                                auditMessage = String.Format("Preset global measure target is set successfully for the report {0} by the user {1}", VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name, UserBL.GetUserById(userId).FullName);
                                toastMessage = String.Format("Preset global measure target is set successfully for the report '{0}' by the user '{1}'", VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name, UserBL.GetUserById(userId).FullName);
                            }
                            response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToastMessage.ToString(), toastMessage, Helper.Status.Success, String.Empty));
                        }
                        else//Create/update Target for User
                        {
                            {
                                // An existing personalized target row is deleted before any new
                                // one is inserted. With usePreset, the row for userTargetId is
                                // deleted as well.
                                if ((userTargetId > 0) || request.usePreset)
                                {

                                    DTO_Target target = new DTO_Target();
                                    target = targetDAL.GetTargetInfo(userTargetId);
                                    TargetDAL.DeleteTarget(userTargetId);
                                }

                                // With usePreset no row is inserted, and the returned id is the
                                // preset id, matching the toast text saying that the user is on
                                // the preset. Otherwise a fresh target row holds the user's own
                                // value.
                                Int32 userTargetIntoTable = defaultTargetId;
                                if (!(request.usePreset)) userTargetIntoTable = targetDAL.InsertTarget(DTOTarget);

                                // The old mapping is removed only when a previous personalized
                                // target existed or the preset was chosen. A first personalized
                                // save simply inserts a mapping.
                                if ((userTargetId > 0) || request.usePreset)
                                    TargetDAL.DeleteUserVisualUnitTarget(request.VisualUnitId, userId, request.MetaDataId, request.AggregateFunction, request.SubVisualUnitId);

                                response.targetId = userTargetIntoTable;

                                if (!(request.usePreset))
                                {
                                    toastMessage = String.Format("Personalized measure target is set successfully for the report '{0}' by the user '{1}'", VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name, UserBL.GetUserById(userId).FullName);
                                    DTO_UserVisualUnitTarget userVUTarget = new DTO_UserVisualUnitTarget();
                                    userVUTarget.UserId = userId;
                                    userVUTarget.VisualUnitId = request.VisualUnitId;
                                    userVUTarget.MetaDataId = request.MetaDataId;
                                    userVUTarget.AggregateFunction = request.AggregateFunction;
                                    userVUTarget.TargetId = userTargetIntoTable;
                                    userVUTarget.SubVisualUnitId = request.SubVisualUnitId;
                                    targetDAL.InsertUserVisualUnitTarget(userVUTarget);
                                }
                                else
                                {
                                    toastMessage = String.Format("User '{0}' is using Preset global measure target for the report '{1}'", UserBL.GetUserById(userId).FullName, VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name);
                                }

                                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToastMessage.ToString(), toastMessage, Helper.Status.Success, String.Empty));
                            }
                        }

                        // Complete is the last step in the scope, so the response is marked
                        // Success only after every write above has succeeded.
                        transactionScope.Complete();
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }

                    // Audit and trace run after the transaction commits. auditMessage is assigned
                    // only in the preset branch, while toastMessage is set in every branch.
                    if (request.changePreset)
                    {
                        AuditBL.AddAudit(userContext, AuditType.Update, auditMessage);
                        TracerHelper.Info(auditMessage + " on measure: " + request.MetaDataId.ToString() + " AggregateFunction:" + request.AggregateFunction + " TargetId:" + response.targetId.ToString());
                    }
                    else
                    {
                        AuditBL.AddAudit(userContext, AuditType.Update, toastMessage);
                        TracerHelper.Info(auditMessage + " on measure: " + request.MetaDataId.ToString() + " AggregateFunction:" + request.AggregateFunction + " TargetId:" + response.targetId.ToString());
                    }

                }
                else
                {
                    // When validation fails, nothing is written and Status is never set to
                    // Success; the messages are built from the validation results.
                    response.MessageResults = MessageResults.Populate(validationResults).Values.ToList();
                }
            }
            catch (Exception ex)
            {
                // The proxy master user name is passed when present, and an empty string
                // otherwise.
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToastMessage.ToString(), ex.Message, Helper.Status.Error, ex.StackTrace));
                throw;
            }
            return response;
        }

        /// <summary>
        /// Reads a target through TargetDAL.FillTarget, which is a different DAL call from the
        /// GetTargetInfo used inside SaveVUTarget.
        /// </summary>
        public static DTO_Target GetTargetInfo(int targetId)
        {
            TargetDAL targetDAL = new TargetDAL();
            DTO_Target dto_Target = targetDAL.FillTarget(targetId);
            return dto_Target;
        }

        /// <summary>
        /// Removes either the preset target or the caller's personalized target, each in its own
        /// read-committed transaction. The preset path is taken only when changePreset is set and
        /// the user has EnableEditTarget. Afterwards it writes audit entries and, for presets, an
        /// account-owner notification. Exceptions are logged and rethrown.
        /// </summary>
        public static Response_SaveVUTarget DeleteVUTarget(Request_DeleteVUTarget request, DTO_User userContext)
        {
            var response = new Response_SaveVUTarget();

            try
            {
                Int32 userId = userContext.Id;

                var transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                var TargetDAL = new TargetDAL();
                if (request.changePreset && userContext.IsFeatureAllowed(Helper.HLOperation.EnableEditTarget))
                {
                    using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {
                        //Set target id to -1 in visual unit target mapping table
                        TargetDAL.DeleteTarget(request.defaultTargetId);
                        // Both steps share one scope, so the target row deletion and the mapping
                        // change commit or roll back together.
                        TargetDAL.UpdateVisualUnitTarget(request.VisualUnitId, request.MetaDataId, request.AggregateFunction, -1,request.SubVisualUnitId);

                        transactionScope.Complete();
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }
                }
                else
                {
                    using (var transactionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions))
                    {
                        // The user's mapping is removed first. The target row for userTargetId is
                        // deleted only when usePreset is false.
                        TargetDAL.DeleteUserVisualUnitTarget(request.VisualUnitId, userId, request.MetaDataId, request.AggregateFunction, request.SubVisualUnitId);

                        if (!(request.usePreset)) TargetDAL.DeleteTarget(request.userTargetId);

                        transactionScope.Complete();

                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }
                }
                if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                {
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToastMessage.ToString(), "Target deleted successfully", Helper.Status.Success, String.Empty));

                    // The preset notification and audit need both changePreset and a positive
                    // defaultTargetId. Any other successful delete is audited as a personalized
                    // delete.
                    if (request.changePreset && request.defaultTargetId > 0)
                    {
                        string auditMessage = String.Format("User '{0}' has deleted the preset global target for the report '{1}' ", UserBL.GetUserById(userContext.Id).FullName, VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name);
                        var notification = new DTO_NewNotification();
                        notification.ObjectId = request.VisualUnitId;
                        notification.ObjectType = Helper.NotificationObjectType.MEASUREDEFINITION;
                        notification.Action = Helper.NotificationAction.UPDATE;
                        notification.CreatedOn = DateTime.Now;
                        notification.UpdatedOn = notification.CreatedOn;
                        notification.ExpiredBy = DateTime.Now.AddDays(7);
                        notification.IssuerId = userContext.Id;
                        notification.RecipientId = 1;
                        notification.RecipientType = Helper.NotificationRecipientType.Account_Owner;
                        notification.Message = auditMessage;

                        NotificationDAL_New _notificationDAL = new NotificationDAL_New();
                        _notificationDAL.CreateNewNotification(notification);
                        AuditBL.AddAudit(userContext, AuditType.Update, auditMessage);
                    }
                    else
                    {
                        string auditMessage = String.Format("User '{0}' has deleted the personalized target for the report '{1}' ", UserBL.GetUserById(userContext.Id).FullName, VisualUnitBL.GetVisualUnit(request.VisualUnitId).Name);
                        AuditBL.AddAudit(userContext, AuditType.Update, auditMessage);
                    }
                }
                else
                {
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.ToastMessage.ToString(), "Failed to delete target", Helper.Status.Error, String.Empty));
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return response;
        }

        public static void DeleteRubricTarget(Int32 rubricId, Int32 userId)
        {
            TargetDAL targetDAL = new TargetDAL();
            targetDAL.DeleteRubricTarget(rubricId);
        }
    }
}
