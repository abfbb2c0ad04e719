/*
 * Adds report visual units to workspace dashboards and removes them, with validation, permission
 * and lock checks, transactional data-layer writes and audit entries. Each public operation checks
 * its ids through a private Validate_ method. That method appends at most one error to the
 * ValidationResults it is given and returns it, so the caller tests IsValid afterwards. Removal
 * first rejects callers who lack the RemoveMyFav feature on dashboards that Helper.IsFav does not
 * flag, then refuses locked dashboards, and sends favourite dashboards to a per-user removal
 * instead of the dashboard write. DetachVisualUnit reuses the removal path to cut a workspace down
 * to a requested set of visual units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using System.Transactions;
using ValtaTo.DataLayer;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using System.Net;


namespace ValtaTo.BusinessLayer
{
    public class DashBoardDetailBL
    {
        public const string Ruleset_AddVisualUnitToDashBoard = "AddVisualUnitToDashBoard";
        public const string Ruleset_RemoveVisualUnitFromDashBoard = "RemoveVisualUnitFromDashBoard";
        #region IsValid
        /// <summary>
        /// Checks the ids in order and stops at the first failure, so DashBoardId 0 with
        /// VisualUnitId -1 yields only the workspace error. Both ids must be positive; whether the
        /// records exist is not checked here.
        /// </summary>
        private static ValidationResults Validate_AddVisualUnitToDashBoard(int DashBoardId, int VisualUnitId, ValidationResults results)
        {
            if (DashBoardId <= 0)
            {
                results.AddResult(new ValidationResult("Invalid workspace reference.", null, "DashBoardId", "DashBoardId", null));
                return results;
            }
            if (VisualUnitId <= 0)
            {
                results.AddResult(new ValidationResult(string.Format("Invalid {0} reference.", "report"), null, "VisualUnitId", "VisualUnitId", null));
                return results;
            }
            return results;
        }
        /// <summary>
        /// Unlike the add check, DashBoardId -2 passes along with positive ids. The visual unit is
        /// checked by looking it up rather than by its sign, so a positive id with no record still
        /// fails.
        /// </summary>
        private static ValidationResults Validate_RemoveVisualUnitFromDashBoard(int DashBoardId, int VisualUnitId, ValidationResults results)
        {
            if (DashBoardId <= 0 && DashBoardId != -2)
            {
                results.AddResult(new ValidationResult("Invalid workspace reference.", null, "DashBoardId", "DashBoardId", null));
                return results;
            }
            bool isVisualUnitReferenceInValid = (VisualUnitBL.GetVisualUnit(VisualUnitId) == null);
            if (isVisualUnitReferenceInValid)
            {
                results.AddResult(new ValidationResult(string.Format("Invalid {0} reference.", "report"), null, "VisualUnitId", "VisualUnitId", null));
                return results;
            }
            return results;
        }
        #endregion IsValid
        

        /// <summary>
        /// Returns a response with Success status and a confirmation message once the link is
        /// written. When an id is invalid, the response instead holds the validation messages and
        /// no write is made. Exceptions are logged with the user's name and proxy user name, then
        /// rethrown unchanged.
        /// </summary>
        public static Response_AddVisualUnitToDashBoard AddVisualUnitToDashBoard(int VisualUnitId, int DashBoardId, DTO_User userContext)
        {	
            Response_AddVisualUnitToDashBoard response = new Response_AddVisualUnitToDashBoard();
            try
            {
                int currentUserId = userContext.Id;

                string message = string.Empty;
                ValidationResults results = Validate_AddVisualUnitToDashBoard(DashBoardId, VisualUnitId, new ValidationResults());
                if (results.IsValid)
                {
                    // Both names are read before the transaction so the confirmation and audit
                    // text can mention them. These lookups expect the records to exist, since
                    // validation only checked that the ids are positive.
                    string dashboardName = DashBoardBL.GetDashBoard(DashBoardId).Name;
                    string visualUnitName = VisualUnitBL.GetVisualUnit(VisualUnitId).Name;
                    // Read-committed scope; Complete marks the write for commit, which takes
                    // effect when the using block disposes the scope.
                    TransactionOptions transOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, transOptions))
                    {
                        DashBoardDAL.AddVisualUnitToDashBoard(DashBoardId, VisualUnitId, 5);
                        tranScope.Complete();

                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                        message = "Report " + visualUnitName + " has been added to workspace " + dashboardName;
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Error.ToString(), message, ValtaTo.Utilities.Helper.Status.Success, string.Empty));

                        // The audit entry runs only after the insert call has returned without
                        // throwing.
                        AuditBL.AddAudit(userContext, CommonPlatform.AuditType.VisualUnit_Actions, message);
                    }
                    

                }
                else
                {
                    response.Status.MessageResults = MessageResults.Populate(results);
                }
                return response;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
        }


        
        
        /// <summary>
        /// Returns early with an error message when the permission or lock check fails. v3Mode only
        /// changes the wording of the permission and validation messages, and only in non-v3 mode
        /// does a permission failure also set BadRequest.
        /// </summary>
        public static Response_RemoveVisualUnitFromDashBoard RemoveVisualUnitFromDashBoard(int VisualUnitId, int DashBoardId, DTO_User userContext, bool v3Mode = false)
        {
            Response_RemoveVisualUnitFromDashBoard response = new Response_RemoveVisualUnitFromDashBoard();
            try
            {
                int currentUserId = userContext.Id;
                bool isUserAdmin = false;
                // Callers without RemoveMyFav may still remove from dashboards that Helper.IsFav
                // flags; only the combination of no feature and a non-favourite dashboard is
                // rejected here.
                isUserAdmin = userContext.IsFeatureAllowed(Helper.HLOperation.RemoveMyFav);
                if (!isUserAdmin && !Utilities.Helper.IsFav(DashBoardId))
                {
                    if(v3Mode)
                    {
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), "REMOVE FROM FAVOURITE NOT ALLOWED", ValtaTo.Utilities.Helper.Status.Error, string.Empty));
                        return response;
                    }
                    else
                    {                                       
                        response.Status.OperationCode = MessageStatus.StatusCode.BadRequest;
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), "Operation Not Allowed", ValtaTo.Utilities.Helper.Status.Error, string.Empty));
                        return response;
                    }

                }

                // A dashboard with any PrivacyLock other than NotLocked blocks removal with a
                // warning; a null lookup skips this check.
                DTO_DashBoard dashboard = DashBoardBL.GetDashBoard(DashBoardId);
                if (dashboard != null)
                {
                    if (dashboard.PrivacyLock != Helper.PrivacyLock.NotLocked)
                    {
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), "REMOVE FROM FAVOURITE NOT ALLOWED", ValtaTo.Utilities.Helper.Status.Warning, "Cannot Delete Visual Unit"));
                        return response;
                    }
                }
                
                ValidationResults results = Validate_RemoveVisualUnitFromDashBoard(DashBoardId, VisualUnitId, new ValidationResults());
                if (results.IsValid)
                {
                    string message = string.Empty;
                    // Favourite dashboards take a per-user path: the removal is keyed by the
                    // current user and the visual unit, not by DashBoardId, and it returns before
                    // any dashboard transaction.
                    if (Utilities.Helper.IsFav(DashBoardId))
                    {
                        UserVisualUnitDAL.RemoveMyFavVUFromDashBoard(currentUserId, VisualUnitId);
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                        message = "Report successfully removed from favorites";
                        AuditBL.AddAudit(userContext, CommonPlatform.AuditType.MyFavourites, message);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), message, ValtaTo.Utilities.Helper.Status.Success, string.Empty));
                        return response;
                    }

                    // The status is set to Success only after Complete returns, so the branch
                    // below sees Success unless the delete threw, in which case the catch takes
                    // over.
                    TransactionOptions transOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, transOptions))
                    {
                        DashBoardDAL.RemoveVisualUnitFromDashBoard(DashBoardId, VisualUnitId);
                        tranScope.Complete();
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }
                    if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {
                        // The visual unit is fetched again here for its name, and the message goes
                        // both to the audit log and to the response.
                        message = "Report " + VisualUnitBL.GetVisualUnit(VisualUnitId).Name + " is removed from workspace " + dashboard.Name;
                        AuditBL.AddAudit(userContext, CommonPlatform.AuditType.VisualUnit_Actions, message);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), message, ValtaTo.Utilities.Helper.Status.Success, string.Empty));
                    }
                    else
                    {
                        message = "Report " + VisualUnitBL.GetVisualUnit(VisualUnitId).Name + " failed to remove from workspace " + dashboard.Name;
                        AuditBL.AddAudit(userContext, CommonPlatform.AuditType.VisualUnit_Actions, message);
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), message, ValtaTo.Utilities.Helper.Status.Error, string.Empty));
                    }

                }
                else
                {
                    if (v3Mode)
                    {
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), "WRONG DATA FOR REMOVING FROM FAVOURITE", ValtaTo.Utilities.Helper.Status.Error, string.Empty));
                    }
                    // Sets the response messages to the Values of the collection that
                    // MessageResults.Populate builds from the validation results.
                    response.MessageResults = MessageResults.Populate(results).Values.ToList<MessageResult>();
                }
            }
            catch (Exception ex)
            {
                // The exception text and stack trace are attached to the response before the
                // exception is logged and rethrown.
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Audit.ToString(), ex.Message, ValtaTo.Utilities.Helper.Status.Error, ex.StackTrace));
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

            return response;
        }

        /// <summary>
        /// Passes the id list straight to the data layer, with no validation or transaction at this
        /// level.
        /// </summary>
        public static void DeleteDashBoardDetailList(List<int> vuIDsToBeDeleted)
        {
            DashBoardDAL.DeleteDashBoardDetailList(vuIDsToBeDeleted);
        }

        /// <summary>
        /// This function is needed when user may want to modify a copy of the 
        /// dashboard. This will remove visual units from the worspace
        /// </summary>
        /// <param name="visuaUnitsToAdd"></param>
        /// <param name="workspace"></param>
        /// <param name="userContext"></param>
        public static List<DTO_UserVisualUnit> DetachVisualUnit(List<DTO_VisualUnit> visuaUnitsToAdd, DTO_DashBoard workspace, DTO_User userContext)
        {

            // This lookup is outside the try, so a failure here propagates as is. Failures inside
            // the removal loop are instead wrapped as an InternalServerError FoundationsException.
            List<DTO_DashBoardVisualUnits> visualUnitsNeedingRemoval = UserDashBoardBL.GetDashBoardVisualUnits(workspace.DashBoardId, userContext);
            List<DTO_UserVisualUnit> detachedVisualUnits = new List<DTO_UserVisualUnit>();
            try
            {
                if (visualUnitsNeedingRemoval != null && visualUnitsNeedingRemoval.Count > 0)
                {
                    List<int> vuIdsInDashboardVisualUnit = visualUnitsNeedingRemoval.Select(i => i.vuId).ToList();
                    List<int> vuIdsRequestedToBeAdded = visuaUnitsToAdd.Select(v => v.VisualUnitId).ToList();

                    // Except yields the ids on the dashboard that are not in the requested list,
                    // without duplicates. For example, with 1, 2 and 3 on the dashboard and 2 and
                    // 4 requested, 1 and 3 are removed and 4 is ignored, since this method never
                    // adds.
                    List<int> VUIdsToBeRemoved = vuIdsInDashboardVisualUnit.Except(vuIdsRequestedToBeAdded).ToList();

                    foreach (int visualUnitIdNeedingRemoval in VUIdsToBeRemoved)
                    {

                        // Visual units for which this lookup returns null are skipped and left on
                        // the dashboard.
                        DTO_VisualUnit visualUnit = VisualUnitBL.GetVisualUnit(visualUnitIdNeedingRemoval, userContext, "displaytime", false, false);
                        if (visualUnit != null)
                        {

                            // The DTO is built before removal so it can be returned once the
                            // record is detached. Only removals reporting Success are collected,
                            // so a permission or lock refusal leaves the unit out of the result
                            // without raising an error.
                            DTO_UserVisualUnit vu = new DTO_UserVisualUnit(visualUnit);
                            Response_RemoveVisualUnitFromDashBoard removeResponse = RemoveVisualUnitFromDashBoard(visualUnitIdNeedingRemoval, workspace.DashBoardId, userContext ); //v3Mode is set to false.
                            if (removeResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
                            {
                                detachedVisualUnits.Add(vu);
                            }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, exc.Message, "Unknown Error.", false);
            }
            return detachedVisualUnits;
        }
    }
}
