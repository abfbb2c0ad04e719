/*
 * Links and unlinks workspaces (dashboards) with roles, and copies a new role link onto the users
 * tied to that role. AddRoleDashBoard validates the ids and inserts the role link. Inside one
 * read-committed TransactionScope it then replaces each role user's dashboard row with a fresh
 * batch, and the scope commits only when the status is Success. DeleteRoleDashBoard removes the
 * user-level links first and then the role link, under one scope. After a commit both clear the
 * dashboard cache and write an audit entry naming the role and dashboard. The remaining methods
 * pass reads straight to RoleDashBoardDAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;
using ValtaTo.BusinessLayer.Utils;
using System.Data;



namespace ValtaTo.BusinessLayer
{
    public class RoleDashBoardBL
    {
        public const string Ruleset_AddRoleDashBoard = "AddRoleDashBoard";

        #region Constructors and class level variables ..

        public RoleDashBoardBL()
        {

        }

        #endregion


        #region Validation methods ..

        /// <summary>
        /// Only negative ids are rejected, so RoleId 0 passes while DashBoardId 0 fails in the next
        /// check; errors are appended rather than thrown so both can be reported together.
        /// </summary>
        private static void Validate_RoleId(int id, ValidationResults results)
        {
            if (id < 0)
            {

                results.AddResult(new ValidationResult("Invalid role.", null, "RoleId", "RoleId", null));
            }
        }

        /// <summary>
        /// Rejects zero as well as negative ids.
        /// </summary>
        private static void Validate_DashBoardId(int id, ValidationResults results)
        {
            if (id <= 0)
            {
                results.AddResult(new ValidationResult("Invalid workspace.", null, "DashBoardId", "DashBoardId", null));
            }
        }

        #endregion


        #region Business logic methods start here ..


        /// <summary>
        /// Exceptions are not rethrown: they go to MessageResults with the stack trace and to
        /// ErrorHandler, so callers must inspect the returned status and messages.
        /// </summary>
        public static DTO_Status AddRoleDashBoard(int RoleId, int DashBoardId, DTO_User userContext)
        {
            DTO_Status status = new DTO_Status();

            try
            {
                int loggedInUserId = userContext.Id;
                // Both validators run before IsValid is checked, so a bad role and a bad dashboard
                // are reported in one response.
                ValidationResults results = new ValidationResults();
                Validate_RoleId(RoleId, results);
                Validate_DashBoardId(DashBoardId, results);
                if (results.IsValid)
                {
                    var userDAL = new ValtaTo.DataLayer.UserDAL();
                    // Required joins an ambient transaction when one exists, otherwise starts a
                    // new read-committed one.
                    TransactionOptions topts = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();

                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, topts))
                    {


                        ValtaTo.DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
                        dal.RoleId = RoleId;
                        dal.DashBoardId = DashBoardId;
                        // If the insert affects no rows, nothing below runs, status is never set
                        // to Success, the scope is not completed and the method returns with no
                        // message.
                        if (dal.AddRoleDashBoard() >= 1)
                        {
                            //link this dashboard to all the users configured for this role.
                            var resUsers1 = userDAL.GetUsers_Role(RoleId);
                            // These users are also found from a second source; this list also
                            // decides each user's display order below.
                            var resUsers2 = UserBL.GetUsers_AndRole(RoleId);
                            // Concat keeps duplicates, so a user returned by both sources is
                            // deleted and queued twice.
                            var resUsers = resUsers1.Concat(resUsers2).ToList();
                            // Success is set before the user step so that a role with no users
                            // still commits the role link.
                            status.status = Helper.ConvertToString(Helper.Status.Success);
                            if (resUsers.Count() > 0)
                            {
                                bool Succeeded = false;
                                List<DTO_UserDashBoard> lstUsersDash = new List<DTO_UserDashBoard>();

                                foreach (var user in resUsers)
                                {
                                    var userDash = new DTO_UserDashBoard();
                                    int userId = user.Id;
                                    // Counts how many times this user appears in resUsers2; any
                                    // match marks the user as coming from that source.
                                    var roleuserId = resUsers2.Where(c => c.Id.Equals(userId)).AsEnumerable().Count();

                                    // If already have, remove
                                    ValtaTo.DataLayer.UserDashBoardDAL.DeleteUserDashBoard_DashBoard(userId, DashBoardId, RoleId);
                                    // The delete just above removes any earlier row for this user,
                                    // dashboard and role, so re-adding a link replaces the old
                                    // row.
                                    userDash.userId = userId;
                                    // Users found in resUsers2 get order 999 and the rest get 5;
                                    // for example, a user only in the GetUsers_Role list gets 5.
                                    userDash.DisplayOrder = roleuserId > 0 ? 999 : 5;
                                    userDash.SharedBy = loggedInUserId;
                                    userDash.SharedOn = DateTime.Now;
                                    userDash.HowShared = Helper.DashBoardShareType.ShareByRole;
                                    lstUsersDash.Add(userDash);
                                }

                                // One batch insert for all users; a result below 1 sets Failure,
                                // which leaves the scope uncompleted and rolls back the role link
                                // too.
                                int res = ValtaTo.DataLayer.UserDashBoardDAL.AddUserDashBoard(lstUsersDash, DashBoardId, RoleId);
                                if (res >= 1)
                                {
                                    Succeeded = true;
                                    status.status = Helper.ConvertToString(Helper.Status.Success);
                                }
                                else
                                {
                                    Succeeded = false;
                                    status.status = Helper.ConvertToString(Helper.Status.Failure);
                                }

                            }

                            // Runs before the status check, so the cache is cleared even when the
                            // user batch failed and the transaction will roll back.
                            DashBoardBL.ClearDashboardCache(DashBoardId);
                            if (status.status == Helper.ConvertToString(Helper.Status.Success))
                                scope.Complete();
                        }
                    }

                    // Checked after the scope is disposed, so the success message and audit follow
                    // a committed transaction; the audit lookups run outside it.
                    if (status.status == Helper.ConvertToString(Helper.Status.Success))
                    {
                        status.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.None.ToString(), "Added workspace for this role successfully.", Helper.Status.Success, string.Empty));
                        AuditBL.AddAudit(userContext, AuditType.Administration, RoleBL.GetRole(RoleId).Name + " and " + DashBoardBL.GetDashBoard(DashBoardId).Name + " linked.");
                    }


                }
                else
                {
                    // Validation failures replace MessageResults with the collected errors and
                    // leave status unset.
                    status.MessageResults = MessageResults.Populate(results).Values.ToList();

                }
            }
            catch (Exception ex)
            {
                status.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.None.ToString(), ex.Message, Helper.Status.Failure, ex.StackTrace));
                // Logs against the user's full name and, when present, the proxy master user name.
                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");


            }

            return status;


        }


        /// <summary>
        /// Unlike AddRoleDashBoard, exceptions are logged and rethrown. A false or zero-row result
        /// just leaves the status unset and rolls back.
        /// </summary>
        public static DTO_Status DeleteRoleDashBoard(int RoleId, int DashBoardId, DTO_User userContext)
        {
            DTO_Status status = new DTO_Status();

            try
            {
                int loggedInUserId = userContext.Id;

                // before removing the WS for role, remove the same in all users
                // which may be existing.. this function handles transaction as well
                TransactionOptions topts = ValtaTo.BusinessLayer.Utils.CustomTransactionOptions.CreateReadCommitedTransactionOptions();

                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, topts))
                {
                    UserDashBoardBL driver1 = new UserDashBoardBL();

                    // User links go first so that no user keeps a link after the role link is
                    // removed; if this returns false the role link stays.
                    if (UserDashBoardBL.DeleteUserDashBoard_Role(RoleId, DashBoardId))
                    {
                        DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
                        dal.RoleId = RoleId;
                        dal.DashBoardId = DashBoardId;
                        if (dal.DeleteRoleDashBoard() >= 1)
                        {
                            DashBoardBL.ClearDashboardCache(DashBoardId);
                            // Completion and Success happen only when both deletes succeeded,
                            // after the cache is cleared.
                            scope.Complete();
                            status.status = Helper.ConvertToString(Helper.Status.Success);
                        }

                    }
                }


                if (status.status == Helper.ConvertToString(Helper.Status.Success))
                {
                    // audit log
                    AuditBL.AddAudit(userContext, AuditType.Administration, RoleBL.GetRole(RoleId).Name + " and " + DashBoardBL.GetDashBoard(DashBoardId).Name + " delinked.");
                }
            }
            catch (Exception ex)
            {

                ErrorHandler.AppHandleError(ex, userContext.FirstName + " " + userContext.LastName, "", userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                // A bare throw keeps the original stack trace for the caller.
                throw;


            }

            return status;

        }


        public static List<DTO_Role> GetDashBoardRoles(int DashBoardId)
        {
            ValtaTo.DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
            return (dal.GetRolesForDashBoard(DashBoardId));
        }

        public static DTO_RoleDashBoardsDetails GetRoleDashBoards_Details(int RoleId, DTO_User userContext)
        {
            DTO_RoleDashBoardsDetails res = new DTO_RoleDashBoardsDetails();

            ValtaTo.DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
            res.DashBoards = dal.GetRoleDashBoards_Details(RoleId);

            return (res);

        }

        /// <summary>
        /// Gets the ids of dashboards that can still be added to the role, then loads each one with
        /// its own DashBoardDAL call, keeping the id order.
        /// </summary>
        public static List<DTO_DashBoard> GetRoleDashBoardsToAdd(int RoleId, DTO_User userContext)
        {

            Response_GetRoleDashBoardsToAdd response = new Response_GetRoleDashBoardsToAdd();

            DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
            List<int> dashboardIds = new List<int>();
            List<DTO_DashBoard> dbs = new List<DTO_DashBoard>();
            
             
            dashboardIds = dal.GetRoleDashBoardsToAdd(RoleId);
            foreach (int dashboardId in dashboardIds)
            {
                DTO_DashBoard d = new DTO_DashBoard();
                 d = ValtaTo.DataLayer.DashBoardDAL.GetDashBoardById(dashboardId);
                 dbs.Add(d);
            }
            return dbs;

        }

        public static DTO_RoleAttributes GetRoleAttributes(int RoleId, DTO_User userContext)
        {
            DTO_RoleAttributes response = new DTO_RoleAttributes();

            ValtaTo.DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
            response.AttrDetails = dal.GetRoleAttribute(RoleId);

            return (response);
        }

        /// <summary>
        /// Makes the same GetRolesForDashBoard call as GetDashBoardRoles.
        /// </summary>
        public static List<DTO_Role> GetRolesForWorkspace(int DashBoardId, DTO_User userContext)

        {

            ValtaTo.DataLayer.RoleDashBoardDAL dal = new DataLayer.RoleDashBoardDAL();
            return dal.GetRolesForDashBoard(DashBoardId);



        }
    }



    #endregion
}
