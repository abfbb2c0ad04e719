/*
 * Handles per-user state for visual units: viewer type and chart or table settings, the collapsed
 * flag, favorites, email inclusion, and cache or mutex names. Each write runs in its own
 * read-committed TransactionScope. Completing the scope depends on the rows-affected count from
 * UserVisualUnitDAL, so a write that touches no rows is rolled back when the scope is disposed.
 * Errors are logged with the user's name and proxy master name, then rethrown. Reads and deletes
 * pass straight through to the data layer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Transactions;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataTransferObjects;

using ValtaTo.DataLayer;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    public class UserVisualUnitBL
    {
        /// <summary>
        /// Appended to every cache key and mutex name built below. With the initial values, vu 12
        /// and user 5 give "vu12userId5notinitialized".
        /// </summary>
        static string cache_context = "notinitialized";
        static string mutex_context = "notinitialized";

        public int Id { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
        public String Collapsed { get; set; }


        public static void Initialize(string moreInfo)
        {
            try
            {
                UserVisualUnitDAL.Initialize();

            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in UserVisualUnitBL Initialize: ");
                throw ex;
            }
        }


        /// <summary>
        /// Returns the ids of the user's visual units on the given dashboard, using userContext.Id
        /// as the user.
        /// </summary>
        public static List<int> GetBriefUVUIdList(int dashboardid, DTO_User userContext)
        {
            List<int> uvuList = UserVisualUnitDAL.GetBriefUVUIdList(userContext.Id, dashboardid);


            return uvuList;

        }


        public static List<DTO_UserVisualUnit> GetUserVisualUnitsInfo(int dashboardid, DTO_User userContext, String displayTime ="displaytime")
        {
            try
            {
                List<DTO_UserVisualUnit> uvuList = UserVisualUnitDAL.GetUserVisualUnitsInfo(userContext.Id, dashboardid);

              


                return uvuList;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
        }

        /// <summary>
        /// Copies the request's viewer type, chart switch, chart and table settings, and email flag
        /// onto a data-layer object, with the user taken from userContext. updateAllUsers is passed
        /// to the update so the data layer decides how widely the change applies.
        /// </summary>
        public static Response_SaveUserVisualUnitViewerType
            UpdateUserVisualUnitViewertype(Request_SaveUserVisualUnitViewerType updateuservisualunit, DTO_User userContext, bool updateAllUsers = false)
        {
            Response_SaveUserVisualUnitViewerType result = new Response_SaveUserVisualUnitViewerType();
            try
            {
                TransactionOptions tso = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions
                    .CreateReadCommitedTransactionOptions();
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, tso))
                {
                    UserVisualUnitDAL uvuDal = new UserVisualUnitDAL();
                    uvuDal.VisualUnitId = updateuservisualunit.VisualUnitId;
                    uvuDal.UserId = userContext.Id;
                    uvuDal.ViewerType = updateuservisualunit.UpdateViewerType;
                    uvuDal.ChartSwitch = updateuservisualunit.ChartSwitch;
                    uvuDal.ChartSettings = updateuservisualunit.ChartSettings;
                    uvuDal.TableSettings = updateuservisualunit.TableSettings;
                    uvuDal.IncludeInEmail = updateuservisualunit.IncludeInEmail;

                    // The scope is completed in both branches. The rows-affected count decides
                    // only whether the response reports Success, with the new viewer type and unit
                    // id, or Failed.
                    if (uvuDal.UpdateUserVisualUnit(updateAllUsers) > 0)
                    {
                        transactionScope.Complete();
                        result.UpdatedViewerType = updateuservisualunit.UpdateViewerType;
                        result.VisualUnitId = uvuDal.VisualUnitId;
                        result.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }
                    else
                    {
                        transactionScope.Complete();

                        result.Status.OperationStatus = MessageStatus.StatusType.Failed;
                    }
                 


                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return result;

        }




        /// <summary>
        /// Loads the single user-visual-unit record for the context user and the given unit,
        /// logging and rethrowing on error.
        /// </summary>
        public static DTO_UserVisualUnit GetUserVisualUnit(int VisualUnitId, DTO_User userContext)
        {
            DTO_UserVisualUnit uvu = null;
            try
            {
                int userId = userContext.Id;
                DTO_UserVisualUnit theVU = UserVisualUnitDAL.GetUserVisualUnit(userId, VisualUnitId);

                return theVU;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }


        }

        /// <summary>
        /// Returns true whenever no exception occurs, even if no row changed. In that case Complete
        /// is skipped and the scope rolls back on dispose.
        /// </summary>
        public static Boolean SetUserVisualUnit_Collapsed(int VisualUnitId, String Collapsed, DTO_User userContext)
        {
            //create or update the given visualunit and collapsed
            try
            {
                int userId = userContext.Id;


                TransactionOptions tso = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions
                 .CreateReadCommitedTransactionOptions();

                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, tso))
                {

                    if (UserVisualUnitDAL.UpdateUserVisualUnit_Collapsed(userId, VisualUnitId, Collapsed) > 0)
                    {
                        transactionScope.Complete();
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }


        }

        public static Boolean AddToFavVisualUnit(int vuId, DTO_User userContext)
        {
            try
            {
                TransactionOptions tso = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions
                 .CreateReadCommitedTransactionOptions();

                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, tso))
                {

                    // The favorite insert commits only when at least one row is reported.
                    if (UserVisualUnitDAL.AddToFavVisualUnit(userContext.Id, vuId) >= 1)
                    {
                        transactionScope.Complete();
                    }

                }

                // The audit entry is written after the scope has closed, so it is not part of the
                // favorite transaction. It is recorded even when no row was added. The audit text
                // uses the unit's name, loaded through VisualUnitBL.
                string strAudit = String.Format("Report {0} added to favorites", VisualUnitBL.GetVisualUnit(vuId).Name);
                AuditBL.AddAudit(userContext, CommonPlatform.AuditType.Add_VU_to_fav, strAudit);
                return true;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }


        }

        /// <summary>
        /// Sets the include-in-email flag for one of the user's visual units to request.Toggle. The
        /// change commits only when a row is affected.
        /// </summary>
        public static void ToggleVUInEmailNotifications(DTO_ToggleEmail request, DTO_User userContext)
        {
            try
            {
                int userId = userContext.Id;

                TransactionOptions tso = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions
                 .CreateReadCommitedTransactionOptions();

                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, tso))
                {

                    if (UserVisualUnitDAL.ToggleIncludeInEmail(userId, request.VisualUnitId, request.Toggle) > 0)
                    {
                        transactionScope.Complete();
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "",
                    userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

        }

        /// <summary>
        /// Deletes through the data layer directly, with no transaction scope or error logging
        /// here.
        /// </summary>
        public static void DeleteUserVUList(List<int> vuIDsToBeDeleted)
        {
            UserVisualUnitDAL.DeleteUserVUList(vuIDsToBeDeleted);
        }

        /// <summary>
        /// Builds a cache key from the unit id, user id and cache context. The "userId" separator
        /// keeps pairs such as (1, 23) and (12, 3) distinct: "vu1userId23…" versus "vu12userId3…".
        /// </summary>
        public static string GetUserVUCacheKey(int vuid, int userId)
        {
            return "vu" + vuid.ToString() + "userId" + userId.ToString() + cache_context;
        }

        /// <summary>
        /// Same layout as the cache key, but with the mutex context as the suffix. For the same
        /// unit and user, the two names share a prefix and differ only in that suffix.
        /// </summary>
        public static string GetUserVUMutexName(int vuid, int userId)
        {
            return "vu" + vuid.ToString() + "userId" + userId.ToString() + mutex_context;
        }

        /// <summary>
        /// bulkDelete is passed to the data layer, which decides how much of the user's rubric data
        /// is removed.
        /// </summary>
        public static void DeleteUserRubric(DTO_ModifyVURubric request, int userId, bool bulkDelete)
        {
            UserVisualUnitDAL.DeleteUserRubric(request, userId, bulkDelete);
        }

        /// <summary>
        /// Returns the ids of all users who have a record for this visual unit.
        /// </summary>
        public static List<int> GetAllUsersUsingVU(int vuId)
        {
           return UserVisualUnitDAL.GetAllUsersUsingVU(vuId);
        }

    }






}
