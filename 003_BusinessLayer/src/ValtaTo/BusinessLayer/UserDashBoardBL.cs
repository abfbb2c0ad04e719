/*
 * Static business-layer operations on a user's dashboards (workspaces): loading, filtering,
 * detaching, reordering, sharing with users or roles, and recording audit entries when the set of
 * shared users changes. Most methods call UserDashBoardDAL inside a try/catch that logs through
 * ErrorHandler.AppHandleError, using the caller's name and proxy master name or a fixed tag, and
 * then rethrows. Writes run inside a TransactionScope built from read-committed options and are
 * committed only when the data layer reports success. The Favorites (-2), Notifications (-3) and
 * KMIs (-4) workspaces are built in memory rather than loaded. UpdateSharedUsers_Dashboard runs
 * AddUserDashBoard inside its own transaction, then writes the audit entries after commit.
 */
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    public class UserDashBoardBL
    {
        /// <summary>
        /// Used as an error message in share results and as the 404 message and hint key in
        /// GetUserWorkspaceDetails.
        /// </summary>
        public const string ERR_WORKSPACE_NOT_FOUND = "Dashboard not found.";
        /// <summary>
        /// Returned when a user id in a share request does not resolve to a user.
        /// </summary>
        public const string ERR_SHAREDUSERS_NOT_FOUND = "Sorry, Failed to found shared users";


        /// <summary>
        /// Delegates to GetUserDashBoards, which logs its own failures, so a data-layer exception
        /// is logged by both methods before it reaches the caller.
        /// </summary>
        public static List<DTO_UserDashBoard> GetSpecificUserDashBoards(DTO_User userContext)
        {

            List<DTO_UserDashBoard> lstDashBoards = null;
            try
            {
                lstDashBoards = GetUserDashBoards(userContext);
            }
            catch (Exception exc)
            {
                // The proxy master name is passed as an empty string when absent so the logger
                // never receives null; the bare throw that follows keeps the original stack trace.
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return lstDashBoards;
        }
        public static List<DTO_UserDashBoard> GetUserDashBoards(DTO_User userContext)
        {
            Response_GetUserDashBoards response = new Response_GetUserDashBoards();
            List<DTO_UserDashBoard> lstDashBoards = null;
            try
            {
                // All dashboards linked to the caller come from the data layer; this method adds
                // only logging.
                lstDashBoards = UserDashBoardDAL.GetUserDashBoards(userContext);
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return lstDashBoards;
        }

        /// <summary>
        /// The search text is rewritten before the query. The userid parameter and userContext are
        /// passed separately, so the listed user need not be the caller.
        /// </summary>
        public static List<DTO_UserDashBoard> GetFilteredDashBoardsList(int userid, DTO_User userContext, string searchstring)
        {
            Response_GetFilteredDashBoardList response = new Response_GetFilteredDashBoardList();
            List<DTO_UserDashBoard> lstDashBoards = null;
            UserDashBoardDAL dal = new UserDashBoardDAL();
          

            try
            {
                // A character class matching either '%' or a single quote; each match becomes two
                // single quotes, e.g. "it's 50%" becomes "it''s 50''".
                String pattern = "[%'%]";
                searchstring = Regex.Replace(searchstring, pattern, "''");
                // The final false argument is a fixed flag for the data-layer filter.
                lstDashBoards = UserDashBoardDAL.GetFilteredDashBoards(userid, userContext, searchstring, false);
                response.dashboardlist = lstDashBoards;

            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return lstDashBoards;
        }

        /// <summary>
        /// Queries by dashboard id only. There is no try/catch here, so failures reach the caller
        /// without being logged.
        /// </summary>
        public static List<DTO_DashBoardVisualUnits> GetDashBoardVisualUnits(int dashBoardId, DTO_User userContext)
        {
            List<DTO_DashBoardVisualUnits> lstDashboardVisualUnits = UserDashBoardDAL.GetDashBoardVisualUnits(dashBoardId);
            return lstDashboardVisualUnits;
        }



        public static List<DTO_User> GetFilteredUsers_Share(string searchstring, DTO_User userContext)
        {
            List<DTO_User> lstUsers = null;
            try
            {
                // A null search string is passed to the data layer as null; any other value goes
                // through Helper.Replace first.
                searchstring = searchstring != null ? (Helper.Replace(searchstring, Helper.ReplaceType.FLD_as_Pipe)) : null;
                lstUsers = UserDAL.GetSimpleFilteredUserList(searchstring);
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return lstUsers;
        }
        public static List<DTO_ProxyUser> GetFilteredUsers_Proxy(string searchstring, DTO_User userContext)
        {

            try
            {
                // Unlike the share search, there is no null check, so a null search string goes
                // straight to Helper.Replace.
                searchstring = Helper.Replace(searchstring, Helper.ReplaceType.FLD_as_Pipe);
                // The caller's numeric user type and id go to the query along with the search
                // text.
                return UserDashBoardDAL.GetFilteredUsers_Proxy(searchstring, (int)userContext.UserTypeNum, userContext.Id);
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
        }

        /// <summary>
        /// Resolves a dashboard in this order: the Favorites pseudo-workspace (by guid or
        /// Helper.IsFav), then KMIs, then Notifications (id -3 only), then a data-layer lookup by
        /// guid or id. If the lookup finds no link and the caller has ACCESS_ALL_REPORTSETS, the
        /// dashboard itself is loaded and wrapped. For callers without that feature, a missing link
        /// returns null instead of throwing.
        /// </summary>
        public static DTO_UserDashBoard GetUserDashBoard(int dashid, DTO_User userContext, string dashguid = null)
        {
            DTO_UserDashBoard data = null;
            try
            {

                int userId = userContext.Id;
                // The pseudo-workspaces return before any database access, so their ids (-2, -4,
                // -3) never reach the data layer.
                if (dashguid == "Favorites" || Helper.IsFav(dashid, null))
                {
                    DTO_DashBoard favorites = null;

                    favorites = new DTO_DashBoard();
                    favorites.DashBoardId = -2;
                    favorites.DashBoardGuid = "Favorites";
                    favorites.Name = "My Favorites";
                    favorites.Description = "Collection of your Favorite Reports";
                    favorites.LastUpdatedByUserId = userContext.Id;
                    favorites.PrivacyLock = Helper.PrivacyLock.Public;
                    data = new DTO_UserDashBoard(favorites);
                    return data;
                }

                if (dashguid == "KMIs" || Helper.IsKMI(dashid, null))
                {
                    DTO_DashBoard favorites = null;

                    favorites = new DTO_DashBoard();
                    favorites.DashBoardId = -4;
                    favorites.DashBoardGuid = "KMIs";
                    favorites.Name = "My Email and KMIs";
                    favorites.Description = "Collection of your Email / Keep me informed reports";
                    favorites.LastUpdatedByUserId = userContext.Id;
                    favorites.PrivacyLock = Helper.PrivacyLock.Public;
                    data = new DTO_UserDashBoard(favorites);
                    return data;
                }

                if (-3 == dashid)
                {
                    DTO_DashBoard favorites = null;

                    favorites = new DTO_DashBoard();
                    favorites.DashBoardId = -3;
                    favorites.DashBoardGuid = Helper.HomePageWorkspaceType.HOME.ToString();
                    favorites.Name = "Notifications Report";
                    favorites.Description = "Your Subscribed Reports";
                    favorites.LastUpdatedByUserId = userContext.Id;
                    favorites.PrivacyLock = Helper.PrivacyLock.Public;
                    data = new DTO_UserDashBoard(favorites);
                    return data;
                }

                // A non-empty guid takes precedence over the id; -1 is passed as the id so the
                // lookup goes by guid alone.
                if (!string.IsNullOrEmpty(dashguid))
                    data = UserDashBoardDAL.GetUserDashBoard(-1, userContext, dashguid);
                else
                    data = UserDashBoardDAL.GetUserDashBoard(dashid, userContext);

                // The fallback lets users with access to all report sets open dashboards that are
                // not linked to them. The result is marked HowShared NONE with the default display
                // order 5.
                if (data == null && userContext.IsFeatureAllowed(Helper.HLOperation.ACCESS_ALL_REPORTSETS))
                {
                    DTO_DashBoard dashboard = DashBoardBL.GetDashBoard(dashid, dashguid);
                    if (dashboard != null)
                    {
                        data = new DTO_UserDashBoard(dashboard);
                        data.userId = userContext.Id;
                        data.LastAccessedOn = DateTime.Now;
                        data.DisplayOrder = 5;
                        data.HowShared = Helper.DashBoardShareType.NONE;
                    }
                    else
                        throw new Exception("Trying to access nonexistant dashboard:" + dashguid + ":" + dashid);
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return data;
        }

        /// <summary>
        /// Removes the caller's own link to a dashboard. It returns an Error response when the link
        /// cannot be loaded and Forbidden when the caller lacks DETACH_WORKSPACE or the dashboard's
        /// privacy lock is not Public. Otherwise it deletes the link in a transaction and resets
        /// the favorite workspace if needed.
        /// </summary>
        public static Response_DetachDashBoard DetachUserDashBoard(int dashBoardId, DTO_User userContext, bool v3Mode = false)
        {
            Response_DetachDashBoard response = new Response_DetachDashBoard();
            try
            {
                int userId = userContext.Id;
                bool canDetachWorkspace = userContext.IsFeatureAllowed(Helper.HLOperation.DETACH_WORKSPACE);

                DTO_UserDashBoard user_dashboard = new DTO_UserDashBoard();
                try
                {
                    // Any exception from the lookup is swallowed and treated the same as not
                    // found, so a data-layer failure here becomes an Error response rather than a
                    // thrown exception.
                    user_dashboard = UserDashBoardDAL.GetUserDashBoard(dashBoardId, userContext);
                }
                catch
                {
                    user_dashboard = null;
                }

                if (user_dashboard == null)
                {
                    response.Status.OperationStatus = MessageStatus.StatusType.Error;
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.DashBoardId.ToString(), "Workspace Not Found", Helper.Status.Error, string.Empty));
                    return response;
                }

                // Both conditions must pass: the feature permission and a Public privacy lock. For
                // example, a user allowed to detach still gets Forbidden for a non-Public
                // dashboard.
                if (!canDetachWorkspace || (user_dashboard.db.PrivacyLock != Helper.PrivacyLock.Public))
                {
                    response.Status.OperationStatus = MessageStatus.StatusType.Forbidden;
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.DashBoardId.ToString(), "Operation Not Allowed", Helper.Status.Forbidden, string.Empty));
                    return response;
                }
                bool careAboutExistingRelations = true;
                if (careAboutExistingRelations)
                {
                    var options = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                    using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, options))
                    {
                        // The link deletion and the favorite reset share one transaction, so
                        // neither persists if the preference update throws.
                        UserDashBoardDAL.DeleteUserDashBoard_DashBoard(userId, dashBoardId);

                        string curr_fav_workspace = UserPreferencesBL.GetFavWorkspace(userContext.Id);
                        // Comparison is by dashboard guid. When the detached workspace was the
                        // favorite, the preference is set to "home" so it no longer points at a
                        // workspace the user has lost.
                        if (user_dashboard.db.DashBoardGuid == curr_fav_workspace)
                        {
                            UserPreferencesBL.SetUserPreferencex(userContext.Id, Helper.UserPreference.FAV_Workspace, "home",userContext);
                        }

                        ts.Complete();
                        // Success is set only after Complete, inside the scope; an exception
                        // before that skips to the catch block.
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                        response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.DashBoardId.ToString(), "Workspace '" + user_dashboard.db.Name + "' detached successfully.", Helper.Status.Success, string.Empty));
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.DashBoardId.ToString(), exc.Message, Helper.Status.Error, exc.StackTrace));
                throw;
            }
            return response;
        }

        /// <summary>
        /// The DAL decides the new order from the list of id strings. When it returns false the
        /// scope is disposed without Complete, the changes roll back, and the status is never set
        /// to Success.
        /// </summary>
        public static Response_ReorderUserDashBoards ReorderUserDashBoards(List<String> DashBoardIds, DTO_User userContext)
        {
            Response_ReorderUserDashBoards response = new Response_ReorderUserDashBoards();
            try
            {
                int userId = userContext.Id;
                var options = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, options))
                {
                    if (UserDashBoardDAL.ReorderUserDashBoards(userId, DashBoardIds))
                    {
                        ts.Complete();
                        response.Status.OperationStatus = MessageStatus.StatusType.Success;
                    }
                }
            }

            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return response;
        }

        /// <summary>
        /// Inserts share links for one dashboard under role id -1 and commits only when the DAL
        /// reports a count of at least 1. A count of 0 rolls back and returns false.
        /// </summary>
        public static bool AddUserDashBoard(List<DTO_UserDashBoard> userDashBoards, int DashBoardId)
        {
            bool status = false;
            try
            {
                int roleId = -1;

                var options = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                // TransactionScopeOption.Required joins any ambient transaction. Called from
                // UpdateSharedUsers_Dashboard, leaving this scope without Complete aborts that
                // caller's transaction too.
                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, options))
                { 
                    if (UserDashBoardDAL.AddUserDashBoard(userDashBoards, DashBoardId, roleId) >= 1)
                    {
                        ts.Complete();
                        status = true;
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, "-add-user-dashboard-", "", "");
                throw;
            }
            return status;
        }
        /// <summary>
        /// Links every dashboard assigned to the role to the user as ROLE-shared entries. A role
        /// with no dashboards counts as success. No transaction scope is opened here, so earlier
        /// inserts are not undone by this method when a later one fails.
        /// </summary>
        public static bool AddUserDashBoard_ByRoleAssignment(int userId, int roleId, int sharedBy)
        {
            bool status = false;
            try
            {
                List<int> dashBoardIds = RoleDashBoardDAL.GetRoleDashBoards(roleId);
                if (dashBoardIds.Count > 0)
                {
                    // One DTO is reused for all iterations. Its fields are identical each time and
                    // only the dashboard id argument changes.
                    DTO_UserDashBoard dashBoard = new DTO_UserDashBoard();
                    foreach (var item in dashBoardIds)
                    {
                        dashBoard.userId = userId;
                        dashBoard.DisplayOrder = 5;
                        dashBoard.SharedBy = sharedBy;
                        dashBoard.SharedOn = DateTime.Now;
                        dashBoard.HowShared = Helper.DashBoardShareType.ROLE;
                        dashBoard.LastAccessedOn = null;
                        // The loop stops at the first add that returns below 1, but status keeps
                        // the value from earlier iterations. For ids [10, 11, 12], if 10 succeeds
                        // and 11 returns 0, the loop breaks before 12 and the method returns true.
                        if (UserDashBoardDAL.AddUserDashBoard(dashBoard, item, roleId) >= 1)
                        {
                            status = true;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    status = true;
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, "-add-user-dashboard-by-role-assignment-", "", "");
                throw;
            }
            return status;
        }

        /// <summary>
        /// An instance method, unlike its neighbours. It passes the enum name as a string and
        /// returns true whenever the DAL call does not throw.
        /// </summary>
        public bool DeleteUserDashBoard_ShareType(int userId, Helper.DashBoardShareType shareType, int roleId = -1)
        {
            bool status = false;
            try
            {
                UserDashBoardDAL.DeleteUserDashBoard_ShareType(userId, shareType.ToString(), roleId);
                status = true;
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, "-delete user dashboard-", "", "");
                throw;
            }
            return status;
        }

        public static bool DeleteUserDashBoard_Role(int roleId, int dashBoardId)
        {
            bool status = false;
            try
            {
                // Get Role Meta Data
                string reportRoleMetaData = (string)AppSettingBL.GetAppSettingValue("RoleMetaData", Convert.ToString(Convert.ToInt32(Helper.MetaData.REPORTS_ROLE_ASIGNMENT)), true);
                UserDashBoardDAL.DeleteUserDashBoard_Role(roleId, dashBoardId, reportRoleMetaData);
                status = true;
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, "-delete-user-dashboard-", "", "");
                throw;
            }
            return status;
        }

        /// <summary>
        /// Builds the workspace detail view for a workspace id string. wsid must not be null, since
        /// Equals is called on it directly. Favorites and KMIs are filled in memory with visual
        /// units listed by type. Any other id is resolved through GetUserDashBoard by guid. An
        /// unresolved id throws a 404 FoundationsException for users without ACCESS_ALL_REPORTSETS.
        /// </summary>
        public static DTO_DataWorkspace GetUserWorkspaceDetails(string wsid, DTO_User user)
        {
            DTO_DataWorkspace response = new DTO_DataWorkspace();
            if (wsid.Equals("Favorites"))
            {
                response.WorkspaceId = -2;
                response.Name = "My Favorites";
                response.Description = string.Empty;
                response.wsid = "Favorites";
                response.Privacy = new DTO_PrivacyLock
                {
                    Label = Helper.PrivacyLock.Public.ToString(),
                    Value = (int)Helper.PrivacyLock.Public
                };
                response.SharedRolesCount = 0;
                response.SharedUsersCount = 0;
                response.VUs = DashBoardBL.GetDashBoardVisualUnitListByType(user, "Favorites");
                return response;
            }
            else if (wsid.Equals("KMIs"))
            {
                response.WorkspaceId = -4;
                response.Name = "My Emails And KMI's";
                response.Description = string.Empty;
                response.wsid = "KMIs";
                response.Privacy = new DTO_PrivacyLock
                {
                    Label = Helper.PrivacyLock.Public.ToString(),
                    Value = (int)Helper.PrivacyLock.Public
                };
                response.SharedRolesCount = 0;
                response.SharedUsersCount = 0;
                response.VUs = DashBoardBL.GetDashBoardVisualUnitListByType(user, "KMIs");
                return response;
            }
            else
            {
                // -1 makes GetUserDashBoard look up by guid; the pseudo-workspace checks inside it
                // also run here.
                DTO_UserDashBoard dashboard = GetUserDashBoard(-1, user, wsid);
                if (dashboard != null)
                {
                    response.WorkspaceId = dashboard.db.DashBoardId;
                    response.Name = dashboard.db.Name;
                    response.Description = dashboard.db.Description;
                    response.LastUpdatedOn = dashboard.db.LastUpdatedOn;
                    response.CreatedOn = dashboard.db.CreatedOn;
                    response.rgborname_color=dashboard.db.rgborname_color;
                    response.VUs = DashBoardBL.GetDashBoardVisualUnitList(dashboard.db.DashBoardId, user, false);
                    response.Privacy = new DTO_PrivacyLock
                    {
                        Label = dashboard.db.PrivacyLock.ToString(),
                        Value = (int)dashboard.db.PrivacyLock
                    };
                    response.wsid = dashboard.db.DashBoardGuid;
                    // The stored type is converted to an int and cast to DashboardType. A number
                    // not defined in that enum gives its digits from ToString, e.g. 7 becomes "7".
                    response.Type = ((Helper.DashboardType)Helper.ConvertToInt32(dashboard.db.dashboardType)).ToString();
                    response.AdditionalData = dashboard.db.addtionalData;
                    // The creator and the last updater are each looked up separately through
                    // UserBL.
                    response.CreatedBy = UserBL.GetUserById(dashboard.db.CreatedByUserId);
                    response.ProfilePic = dashboard.db.profilePic;
                    response.ShareType = dashboard.db.ShareType;
                    response.LastUpdatedByUser = UserBL.GetUserById(dashboard.db.LastUpdatedByUserId);
                    response.UserTypeNum = user.UserTypeNum;
                    response.SharedUsersInfo = dashboard.db.GetUserShare_List();
                    // Counts fall back to 0 when the share or role lists are null.
                    response.SharedUsersCount = response.SharedUsersInfo != null ? response.SharedUsersInfo.Count : 0;
                    response.RolesForWorkSpace = RoleDashBoardBL.GetRolesForWorkspace(dashboard.db.DashBoardId, user);
                    response.SharedRolesCount = response.RolesForWorkSpace != null ? response.RolesForWorkSpace.Count : 0;
                    response.AppGUID = dashboard.db.AppGUID;
                    return response;
                }
                else if (user.IsFeatureAllowed(Helper.HLOperation.ACCESS_ALL_REPORTSETS))
                {
                    return null;
                }
                else
                {
                    // The hint is looked up from Validation_err_message_hints with the same
                    // constant used as the message. The workspace name stored in Data is the raw
                    // wsid, since dashboard is null on this path.
                    var exception = new FoundationsException(System.Net.HttpStatusCode.NotFound, ERR_WORKSPACE_NOT_FOUND, Validation_err_message_hints[ERR_WORKSPACE_NOT_FOUND],false);
                    exception.Data["workspaceName"] = dashboard == null ? wsid : dashboard.db.Name;
                    throw exception;
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the caller lacks SHARE_DASHBOARD. Only links of
        /// share type SHARE are listed, not role-based ones.
        /// </summary>
        public static List<DTO_ShareUserInfo> GetSharedUsers_Dashboard(int dashBoardId, DTO_User userContext)
        {
            bool canUpdateSharedUsers = userContext.IsFeatureAllowed(Helper.HLOperation.SHARE_DASHBOARD);

            if (!canUpdateSharedUsers)
            {

                return null;
            }

            List<DTO_ShareUserInfo> lstTrendAlertUsers = UserDashBoardDAL.GetUsers_Share(dashBoardId, Helper.DashBoardShareType.SHARE);
            return lstTrendAlertUsers;
        }

        /// <summary>
        /// Replaces the full set of users a dashboard is shared with. It returns an empty list on
        /// success, or one message when a permission, dashboard or user check fails. All checks run
        /// before any write. An empty UserToShareWith removes every existing SHARE link and sends
        /// no notifications.
        /// </summary>
        public static List<MessageResult> UpdateSharedUsers_Dashboard(List<int> UserToShareWith, int DashBoardId, DTO_User userContext)
        {
            try
            {
                int userId = userContext.Id;
                List<MessageResult> result = new List<MessageResult>();

                // Check if current user has permissions to do this
                bool canUpdateSharedUsers = userContext.IsFeatureAllowed(Helper.HLOperation.SHARE_DASHBOARD);

                if (!canUpdateSharedUsers)
                {
                    result.Add(new MessageResult("ShareDashBoard", "UNAUTHORISED ACCESS", Helper.Status.Forbidden, string.Empty));
                    return result;
                }

                var dashboard = DashBoardBL.GetDashBoard(DashBoardId, null);
                if (dashboard == null)
                {
                    result.Add(new MessageResult("ShareDashBoard", ERR_WORKSPACE_NOT_FOUND, Helper.Status.Error, string.Empty));
                    return result;
                }

                // Every id is checked before anything is deleted; the first unknown id stops the
                // method with no changes made.
                foreach (var item in UserToShareWith)
                {
                    DTO_User userTemp = UserBL.GetUserById(item);
                    if (userTemp == null)
                    {
                        result.Add(new MessageResult("ShareDashBoard", ERR_SHAREDUSERS_NOT_FOUND, Helper.Status.Error, string.Empty));
                        return result;
                    }

                }
                /**
                    1. Fetch ids from DB
                    2. Delete all existing share from DashBoard
                    3. Add new share to current DashBoard
                    4. Audit Changes with new sharedids.

                **/
                var oldShareIds = UserDashBoardDAL.GetSharedUsersIds_Dashboard(DashBoardId);
                var options = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                
                using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, options))
                {
                    // Deleting first and re-adding inside one transaction means a failed add rolls
                    // back the deletion too.
                    UserDashBoardDAL.DeleteAllSharedUsers_Dashboard(DashBoardId);
                    List<DTO_UserDashBoard> userDashBoards = new List<DTO_UserDashBoard>();
                    foreach (var item in UserToShareWith)
                    {
                        DTO_UserDashBoard userDashBoard = new DTO_UserDashBoard();
                        userDashBoard.userId = item;
                        userDashBoard.DisplayOrder = 5;
                        userDashBoard.HowShared = Helper.DashBoardShareType.SHARE;
                        userDashBoard.SharedBy = userId;
                        userDashBoard.SharedOn = DateTime.Now;
                        userDashBoard.LastAccessedOn = null;
                        userDashBoards.Add(userDashBoard);
                    }
                    if (userDashBoards.Count > 0)
                    {
                        // Notifications are created only when the add succeeded, one per
                        // recipient, issued by the sharing user and expiring 7 days after
                        // creation.
                        if (AddUserDashBoard(userDashBoards, DashBoardId))
                        {
                            foreach (var item in userDashBoards)
                            {
                                DTO_NewNotification notification = new DTO_NewNotification();
                                notification.ObjectId = DashBoardId;
                                notification.ObjectType = Helper.NotificationObjectType.Workspace;
                                notification.Action = Helper.NotificationAction.Share;
                                notification.CreatedOn = DateTime.Now;
                                notification.UpdatedOn = notification.CreatedOn;
                                notification.ExpiredBy = DateTime.Now.AddDays(7);
                                notification.IssuerId = item.SharedBy;
                                notification.RecipientId = item.userId;
                                notification.RecipientType = Helper.NotificationRecipientType.User;
                                NotificationDAL_New dal1 = new NotificationDAL_New();
                                dal1.CreateNewNotification(notification);
                            }
                        }
                    }
                    // The cache is cleared inside the scope, before Complete, so it is cleared
                    // even when the commit itself fails.
                    DashBoardBL.ClearDashboardCache(DashBoardId);
                    ts.Complete();
                }

                // Runs after the transaction is disposed, so audit entries are written only after
                // a successful commit.
                UserDashBoardShareAudit_Task(userContext, oldShareIds, UserToShareWith);



                return result;

            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }

        }

        /// <summary>
        /// Writes two audit entries, one for removed users and one for added users, built from set
        /// differences. For example, old [1, 2, 3] and new [2, 4] give removed [1, 3] and added
        /// [4]. It returns early only when both lists are null or empty; otherwise both entries are
        /// written, even when one of the name lists is empty.
        /// </summary>
        private static void UserDashBoardShareAudit_Task(DTO_User userperformingaction, List<int> oldlist, List<int> newlist)
        {

            if (Helper.IsNullOrEmpty(oldlist) && Helper.IsNullOrEmpty(newlist))
                return;
            // After the early-return check, a null list is treated as empty so the set differences
            // below work.
            oldlist = oldlist ?? new List<int>();
            newlist = newlist ?? new List<int>();

            List<int> init_removed_access = oldlist.Where(user => !newlist.Any(user2 => user2 == user)).ToList();
           
            String details_str = "";
            String audit_name1 = "";
            foreach(var id in init_removed_access)
            {
                var user = UserBL.GetUserById(id);
                // Full names are appended in order, with the separator chosen by
                // Helper.SuffixComma based on the text built so far.
                details_str += Helper.SuffixComma(details_str) + user.FullName;
            }
            audit_name1 = $"{userperformingaction.FirstName} removed access from users: {details_str}"; 
            AuditBL.AddAudit(userperformingaction, AuditType.DashBoard_Share, audit_name1, null);


            List<int> init_added_access = newlist.Where(user => !oldlist.Any(user2 => user2 == user)).ToList();

            String details_str2 = "";
            foreach (var id in init_added_access)
            {
                var user = UserBL.GetUserById(id);
                details_str2 += Helper.SuffixComma(details_str2) + user.FullName;
            }
            audit_name1 = $"{userperformingaction.FirstName} gave access to users: {details_str2}";
            AuditBL.AddAudit(userperformingaction, AuditType.DashBoard_Share, audit_name1, null);

        }

        /// <summary>
        /// The additional roles are read before the transaction opens. This scope uses default
        /// TransactionScope options instead of the read-committed options used elsewhere. Complete
        /// is called whatever the DAL returns, so a false result is still committed and only
        /// changes the returned status.
        /// </summary>
        public static bool UpdateDashboardsByAdditionalRoles(int userId, DTO_User userContext)
        {
            bool status = false;
            try
            {
                List<int> additionalRoles = RoleBL.GetAdditionalRolesByUserId(userId, userContext);
                using (TransactionScope ts = new TransactionScope())
                {
                    if (UserDashBoardDAL.UpdateDashboardsByAdditionalRoles(userId, additionalRoles, userContext))
                    {
                        status = true;
                    }
                    ts.Complete();
                }
            }
            catch (Exception exc)
            {
                ErrorHandler.AppHandleError(exc, "Method UpdateDashboardsByAdditionalRoles for UserId: " + userId + " by " + userContext.FirstName + " " + userContext.LastName, "", "");
                throw;
            }
            return status;
        }
        /// <summary>
        /// A direct pass-through to the data layer, with no logging or exception handling.
        /// </summary>
        public static bool CheckIfWorkSpacesIsAccessible(string wsid, int userId)
        {
            return UserDashBoardDAL.CheckIfWorkSpacesIsAccessible(wsid, userId);
        }

        /// <summary>
        /// Maps each error constant to the hint shown with it; GetUserWorkspaceDetails reads it
        /// with the indexer, so a missing key would throw.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        {
            { ERR_WORKSPACE_NOT_FOUND, "Try searching for Another Dashboard." },
            { ERR_SHAREDUSERS_NOT_FOUND, "Sorry, you are not allowed to do this operation." }

        };
    }
}
