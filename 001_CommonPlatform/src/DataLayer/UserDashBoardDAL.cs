using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The workspaces each user has (UserDashBoard): owned, shared with the user, or given through a role, in the user's order.
    /// </summary>
    public class UserDashBoardDAL : BaseDAL
    {
        private const string UserDashBoardColumns = ", ud.[UserId], ud.[DisplayOrder], ud.[HowShared], ud.[SharedBy], ud.[SharedOn], ud.[LastAccessedOn]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("UserDashBoard", @"CREATE TABLE [UserDashBoard] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [DashBoardId] INT NOT NULL,
                [RoleId] INT NOT NULL DEFAULT (-1),
                [DisplayOrder] INT NOT NULL DEFAULT (5),
                [HowShared] NVARCHAR(32) NOT NULL,
                [SharedBy] INT NOT NULL DEFAULT (-1),
                [SharedOn] DATETIME NOT NULL,
                [LastAccessedOn] DATETIME NULL)");
        }

        private static List<DTO_UserDashBoard> Select(string condition, Dictionary<string, object> parameters)
        {
            string sql = "SELECT " + DashBoardDAL.DashBoardColumns + UserDashBoardColumns + @" FROM [UserDashBoard] ud INNER JOIN [DashBoard] d ON d.[Id] = ud.[DashBoardId]
                          WHERE d.[Deleted] = 'N' AND " + condition + " ORDER BY ud.[DisplayOrder], d.[Name]";
            List<DTO_UserDashBoard> userDashBoards = Query<DTO_UserDashBoard>(sql, parameters);
            List<DTO_DashBoard> dashBoards = Query<DTO_DashBoard>(sql, parameters);
            for (int i = 0; i < userDashBoards.Count; i++)
                userDashBoards[i].db = dashBoards[i];
            return userDashBoards;
        }

        /// <summary>
        /// Gives the workspace to each user (the role it comes through, or -1); the rows written.
        /// </summary>
        public static int AddUserDashBoard(List<DTO_UserDashBoard> userDashBoards, int dashBoardId, int roleId)
        {
            return userDashBoards.Sum(userDashBoard => AddUserDashBoard(userDashBoard, dashBoardId, roleId));
        }

        public static int AddUserDashBoard(DTO_UserDashBoard userDashBoard, int dashBoardId, int roleId)
        {
            return Execute(@"INSERT INTO [UserDashBoard] ([UserId], [DashBoardId], [RoleId], [DisplayOrder], [HowShared], [SharedBy], [SharedOn], [LastAccessedOn])
                             VALUES (@userId, @dashBoardId, @roleId, @displayOrder, @howShared, @sharedBy, @sharedOn, @lastAccessedOn)",
                new Dictionary<string, object> { { "userId", userDashBoard.userId }, { "dashBoardId", dashBoardId }, { "roleId", roleId },
                    { "displayOrder", userDashBoard.DisplayOrder }, { "howShared", userDashBoard.HowShared.ToString() }, { "sharedBy", userDashBoard.SharedBy },
                    { "sharedOn", userDashBoard.SharedOn }, { "lastAccessedOn", userDashBoard.LastAccessedOn } });
        }

        /// <summary>
        /// The user's workspace, by its id, or by its guid when one is given; null when the user doesn't have it.
        /// </summary>
        public static DTO_UserDashBoard GetUserDashBoard(int dashBoardId, DTO_User userContext, string dashBoardGuid = null)
        {
            return Select("ud.[UserId] = @userId AND " + (string.IsNullOrEmpty(dashBoardGuid) ? "d.[Id] = @id" : "d.[DashBoardGuid] = @guid"),
                new Dictionary<string, object> { { "userId", userContext.Id }, { "id", dashBoardId }, { "guid", dashBoardGuid } }).FirstOrDefault();
        }

        public static List<DTO_UserDashBoard> GetUserDashBoards(DTO_User userContext)
        {
            return Select("ud.[UserId] = @userId", new Dictionary<string, object> { { "userId", userContext.Id } });
        }

        /// <summary>
        /// The user's workspaces (or, for all, every workspace) whose name holds the search string, escaped by the caller.
        /// </summary>
        public static List<DTO_UserDashBoard> GetFilteredDashBoards(int userId, DTO_User userContext, string searchString, bool all)
        {
            string nameLike = "d.[Name] LIKE N'%" + searchString + "%'";
            if (!all)
                return Select("ud.[UserId] = @userId AND " + nameLike, new Dictionary<string, object> { { "userId", userId } });
            return Query<DTO_DashBoard>("SELECT " + DashBoardDAL.DashBoardColumns + " FROM [DashBoard] d WHERE d.[Deleted] = 'N' AND " + nameLike + " ORDER BY d.[Name]")
                .Select(dashBoard => new DTO_UserDashBoard(dashBoard) { userId = userId }).ToList();
        }

        public static List<DTO_DashBoardVisualUnits> GetDashBoardVisualUnits(int dashBoardId)
        {
            return Query<DTO_DashBoardVisualUnits>(@"SELECT dv.[VisualUnitId] AS vuId, v.[Name], v.[AppGUID] AS VisualUnitAppGuid, d.[AppGUID] AS DashboardAppGuid
                                                     FROM [DashBoardVisualUnits] dv INNER JOIN [VisualUnit] v ON v.[Id] = dv.[VisualUnitId] INNER JOIN [DashBoard] d ON d.[Id] = dv.[DashBoardId]
                                                     WHERE dv.[DashBoardId] = @id AND v.[Deleted] = 'N' ORDER BY dv.[DisplayOrder]",
                new Dictionary<string, object> { { "id", dashBoardId } });
        }

        /// <summary>
        /// Active users, other than the user, that the user may act for: those of a user type not above the user's own.
        /// </summary>
        public static List<DTO_ProxyUser> GetFilteredUsers_Proxy(string searchString, int userType, int userId)
        {
            return UserDAL.GetSimpleFilteredUserList(searchString).Where(user => user.Id != userId && (int)user.UserTypeNum <= userType)
                .Select(user => new DTO_ProxyUser { id = user.Id, name = user.FullName, email = user.EmailAddress }).ToList();
        }

        /// <summary>
        /// Takes the workspace from the user (only as given through the role, when one is given).
        /// </summary>
        public static int DeleteUserDashBoard_DashBoard(int userId, int dashBoardId, int roleId = -1)
        {
            return Execute("DELETE FROM [UserDashBoard] WHERE [UserId] = @userId AND [DashBoardId] = @dashBoardId" + (roleId > 0 ? " AND [RoleId] = @roleId" : ""),
                new Dictionary<string, object> { { "userId", userId }, { "dashBoardId", dashBoardId }, { "roleId", roleId } });
        }

        public static int DeleteDashBoardFromAllUserAccounts(int dashBoardId)
        {
            return Execute("DELETE FROM [UserDashBoard] WHERE [DashBoardId] = @dashBoardId", new Dictionary<string, object> { { "dashBoardId", dashBoardId } });
        }

        public static int DeleteUserDashBoard_ShareType(int userId, string shareType, int roleId)
        {
            return Execute("DELETE FROM [UserDashBoard] WHERE [UserId] = @userId AND [HowShared] = @shareType" + (roleId > 0 ? " AND [RoleId] = @roleId" : ""),
                new Dictionary<string, object> { { "userId", userId }, { "shareType", shareType }, { "roleId", roleId } });
        }

        /// <summary>
        /// Takes the workspace from the users it was given to through the role: the role's own users, and those holding the role
        /// by the report-role attribute (metadata given).
        /// </summary>
        public static int DeleteUserDashBoard_Role(int roleId, int dashBoardId, string reportRoleMetaData)
        {
            return Execute(@"DELETE FROM [UserDashBoard] WHERE [DashBoardId] = @dashBoardId AND ([RoleId] = @roleId OR ([HowShared] IN ('ROLE', 'ShareByRole')
                                 AND [UserId] IN (SELECT [UserId] FROM [UserAttributes] WHERE [MetaDataId] = @metaDataId AND [KeyValue] = @roleValue)))",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "roleId", roleId }, { "metaDataId", ConvertToInt32(reportRoleMetaData) }, { "roleValue", roleId } });
        }

        /// <summary>
        /// Gives the user's workspaces the display order of their place in the list of ids.
        /// </summary>
        public static bool ReorderUserDashBoards(int userId, List<string> dashBoardIds)
        {
            for (int i = 0; i < dashBoardIds.Count; i++)
                Execute("UPDATE [UserDashBoard] SET [DisplayOrder] = @order WHERE [UserId] = @userId AND [DashBoardId] = @dashBoardId",
                    new Dictionary<string, object> { { "order", i + 1 }, { "userId", userId }, { "dashBoardId", ConvertToInt32(dashBoardIds[i]) } });
            return true;
        }

        /// <summary>
        /// The users the workspace is given to in the way given; RecentlyShared and ByUser ask for the users it is shared with
        /// one by one (stored as SHARE), read as "Shared", the latest shared first.
        /// </summary>
        public static List<DTO_ShareUserInfo> GetUsers_Share(int dashBoardId, DashBoardShareType shareType)
        {
            bool byUser = shareType == DashBoardShareType.RecentlyShared || shareType == DashBoardShareType.ByUser;
            return Query<DTO_ShareUserInfo>(@"SELECT u.[Id] AS UserId, u.[FirstName], u.[LastName], u.[EmailAddress], " + (byUser ? "'Shared'" : "ud.[HowShared]") + @" AS ShareType
                                              FROM [UserDashBoard] ud INNER JOIN [Users] u ON u.[Id] = ud.[UserId]
                                              WHERE ud.[DashBoardId] = @dashBoardId AND ud.[HowShared] = @shareType AND u.[DeletedOn] IS NULL
                                              ORDER BY " + (byUser ? "ud.[SharedOn] DESC, " : "") + "u.[FirstName], u.[LastName]",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "shareType", (byUser ? DashBoardShareType.SHARE : shareType).ToString() } });
        }

        public static List<int> GetSharedUsersIds_Dashboard(int dashBoardId)
        {
            return Query<int>("SELECT [UserId] FROM [UserDashBoard] WHERE [DashBoardId] = @dashBoardId AND [HowShared] = @share",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "share", DashBoardShareType.SHARE.ToString() } });
        }

        public static int DeleteAllSharedUsers_Dashboard(int dashBoardId)
        {
            return Execute("DELETE FROM [UserDashBoard] WHERE [DashBoardId] = @dashBoardId AND [HowShared] = @share",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "share", DashBoardShareType.SHARE.ToString() } });
        }

        /// <summary>
        /// Gives the user the workspaces of the user's additional roles, and takes those of roles the user no longer has.
        /// </summary>
        public static bool UpdateDashboardsByAdditionalRoles(int userId, List<int> additionalRoles, DTO_User userContext)
        {
            string roles = string.Join(",", additionalRoles.Select(roleId => (int)roleId).DefaultIfEmpty(-1));
            Execute(@"DELETE FROM [UserDashBoard] WHERE [UserId] = @userId AND [HowShared] = 'ShareByRole' AND [RoleId] NOT IN (" + roles + @")
                          AND [RoleId] <> (SELECT [RoleId] FROM [Users] WHERE [Id] = @userId)", new Dictionary<string, object> { { "userId", userId } });
            Execute(@"INSERT INTO [UserDashBoard] ([UserId], [DashBoardId], [RoleId], [DisplayOrder], [HowShared], [SharedBy], [SharedOn])
                      SELECT @userId, rd.[DashBoardId], rd.[RoleId], 999, 'ShareByRole', @sharedBy, @now FROM [RoleDashBoard] rd
                      WHERE rd.[RoleId] IN (" + roles + ") AND NOT EXISTS (SELECT 1 FROM [UserDashBoard] ud WHERE ud.[UserId] = @userId AND ud.[DashBoardId] = rd.[DashBoardId])",
                new Dictionary<string, object> { { "userId", userId }, { "sharedBy", userContext.Id }, { "now", DateTime.Now } });
            return true;
        }

        /// <summary>
        /// Whether the user has the workspace of the guid.
        /// </summary>
        public static bool CheckIfWorkSpacesIsAccessible(string wsid, int userId)
        {
            return Query<int>(@"SELECT COUNT(*) FROM [UserDashBoard] ud INNER JOIN [DashBoard] d ON d.[Id] = ud.[DashBoardId]
                                WHERE d.[DashBoardGuid] = @wsid AND ud.[UserId] = @userId AND d.[Deleted] = 'N'",
                new Dictionary<string, object> { { "wsid", wsid }, { "userId", userId } }).First() > 0;
        }
    }
}
