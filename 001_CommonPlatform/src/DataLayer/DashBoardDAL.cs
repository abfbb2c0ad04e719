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
    /// Workspaces (DashBoard) and the visual units on them, in order (DashBoardVisualUnits).
    /// </summary>
    public class DashBoardDAL : BaseDAL
    {
        internal const string DashBoardColumns = @"d.[Id] AS DashBoardId, d.[DashBoardGuid], d.[AppGUID], d.[Name], d.[Description], d.[PrivacyLock], d.[ShareType], d.[CreatedByUserId],
                                                  d.[LastUpdatedByUserId], d.[CreatedOn], d.[LastUpdatedOn], d.[rgborname_color],
                                                  (SELECT COUNT(*) FROM [DashBoardVisualUnits] dv WHERE dv.[DashBoardId] = d.[Id]) AS numberofVU,
                                                  (SELECT COUNT(*) FROM [UserDashBoard] ud WHERE ud.[DashBoardId] = d.[Id] AND ud.[HowShared] = 'SHARE') AS SharedUsersCount,
                                                  (SELECT COUNT(*) FROM [RoleDashBoard] rd WHERE rd.[DashBoardId] = d.[Id]) AS SharedRolesCount";

        public static void Initialize(string moreinfo)
        {
            SchemaInitHelper.check_create_table("DashBoard", @"CREATE TABLE [DashBoard] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DashBoardGuid] NVARCHAR(64) NOT NULL,
                [AppGUID] NVARCHAR(128) NULL,
                [Name] NVARCHAR(256) NOT NULL,
                [Description] NVARCHAR(1024) NULL,
                [PrivacyLock] INT NOT NULL DEFAULT (0),
                [ShareType] INT NOT NULL DEFAULT (0),
                [CreatedByUserId] INT NOT NULL,
                [LastUpdatedByUserId] INT NOT NULL,
                [rgborname_color] NVARCHAR(64) NULL,
                [Deleted] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("DashBoardVisualUnits", @"CREATE TABLE [DashBoardVisualUnits] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DashBoardId] INT NOT NULL,
                [VisualUnitId] INT NOT NULL,
                [DisplayOrder] INT NOT NULL DEFAULT (0),
                [Locked] BIT NOT NULL DEFAULT (0))");
            UserDashBoardDAL.Initialize();
            RoleDashBoardDAL.Initialize();
        }

        /// <summary>
        /// A workspace that is not deleted, by its id, or by its guid when the id is not positive; null when there is none.
        /// </summary>
        public static DTO_DashBoard GetDashBoard(int dashBoardId, string guid = null)
        {
            return dashBoardId > 0 || guid == null ? GetDashBoardWhere("d.[Id] = @value", dashBoardId) : GetDashBoardByGuid(guid);
        }

        public static DTO_DashBoard GetDashBoardById(int dashBoardId)
        {
            return GetDashBoardWhere("d.[Id] = @value", dashBoardId);
        }

        public static DTO_DashBoard GetDashBoardByGuid(string guid)
        {
            return GetDashBoardWhere("d.[DashBoardGuid] = @value", guid);
        }

        public static DTO_DashBoard GetDashBoardByName(string name)
        {
            return GetDashBoardWhere("d.[Name] = @value", name);
        }

        private static DTO_DashBoard GetDashBoardWhere(string condition, object value)
        {
            return Query<DTO_DashBoard>("SELECT " + DashBoardColumns + " FROM [DashBoard] d WHERE d.[Deleted] = 'N' AND " + condition,
                new Dictionary<string, object> { { "value", value } }).FirstOrDefault();
        }

        /// <summary>
        /// Whether another workspace (not the one given) has the name.
        /// </summary>
        public static bool DashBoardNameExists(int dashBoardId, string name)
        {
            return Query<int>("SELECT COUNT(*) FROM [DashBoard] WHERE [Deleted] = 'N' AND [Name] = @name AND [Id] <> @id",
                new Dictionary<string, object> { { "name", name }, { "id", dashBoardId } }).First() > 0;
        }

        /// <summary>
        /// Writes a new workspace (a new guid when it has none); its id.
        /// </summary>
        public static int CreateNewDashBoard(DTO_DashBoard dashBoard)
        {
            if (string.IsNullOrEmpty(dashBoard.DashBoardGuid))
                dashBoard.DashBoardGuid = Guid.NewGuid().ToString();
            return ExecuteAndReturnIdentity(@"INSERT INTO [DashBoard] ([DashBoardGuid], [AppGUID], [Name], [Description], [PrivacyLock], [ShareType], [CreatedByUserId],
                                                  [LastUpdatedByUserId], [rgborname_color], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@guid, @appGuid, @name, @description, @privacyLock, @shareType, @createdBy, @updatedBy, @color, @createdOn, @updatedOn)",
                new Dictionary<string, object> { { "guid", dashBoard.DashBoardGuid }, { "appGuid", dashBoard.AppGUID }, { "name", dashBoard.Name },
                    { "description", dashBoard.Description }, { "privacyLock", (int)dashBoard.PrivacyLock }, { "shareType", (int)dashBoard.ShareType },
                    { "createdBy", dashBoard.CreatedByUserId }, { "updatedBy", dashBoard.LastUpdatedByUserId }, { "color", dashBoard.rgborname_color },
                    { "createdOn", dashBoard.CreatedOn }, { "updatedOn", dashBoard.LastUpdatedOn } });
        }

        public static int EditDashBoard(DTO_DashBoard dashBoard)
        {
            return Execute(@"UPDATE [DashBoard] SET [Name] = @name, [Description] = @description, [PrivacyLock] = @privacyLock, [rgborname_color] = @color,
                                 [LastUpdatedByUserId] = @updatedBy, [LastUpdatedOn] = @updatedOn WHERE [Id] = @id",
                new Dictionary<string, object> { { "name", dashBoard.Name }, { "description", dashBoard.Description }, { "privacyLock", (int)dashBoard.PrivacyLock },
                    { "color", dashBoard.rgborname_color }, { "updatedBy", dashBoard.LastUpdatedByUserId }, { "updatedOn", dashBoard.LastUpdatedOn }, { "id", dashBoard.DashBoardId } });
        }

        public static int DeleteDashBoard(int dashBoardId)
        {
            ClearDashboardCache(dashBoardId);
            return Execute("UPDATE [DashBoard] SET [Deleted] = 'Y' WHERE [Id] = @id", new Dictionary<string, object> { { "id", dashBoardId } });
        }

        /// <summary>
        /// Takes every visual unit off the workspace.
        /// </summary>
        public static int DeleteDashBoardDetail(int dashBoardId)
        {
            return Execute("DELETE FROM [DashBoardVisualUnits] WHERE [DashBoardId] = @id", new Dictionary<string, object> { { "id", dashBoardId } });
        }

        /// <summary>
        /// Takes the visual units off every workspace.
        /// </summary>
        public static int DeleteDashBoardDetailList(List<int> visualUnitIds)
        {
            if (visualUnitIds == null || visualUnitIds.Count == 0)
                return 0;
            return Execute("DELETE FROM [DashBoardVisualUnits] WHERE [VisualUnitId] IN (" + string.Join(",", visualUnitIds.Select(id => (int)id)) + ")");
        }

        /// <summary>
        /// The visual units on a workspace (id and display order), in order.
        /// </summary>
        public static List<DTO_VisualUnit> GetDashBoardVisualUnits(int dashBoardId)
        {
            return Query<DTO_VisualUnit>(@"SELECT dv.[VisualUnitId], dv.[DisplayOrder], v.[Name] FROM [DashBoardVisualUnits] dv INNER JOIN [VisualUnit] v ON v.[Id] = dv.[VisualUnitId]
                                           WHERE dv.[DashBoardId] = @id AND v.[Deleted] = 'N' ORDER BY dv.[DisplayOrder], dv.[Id]",
                new Dictionary<string, object> { { "id", dashBoardId } });
        }

        /// <summary>
        /// The visual units that are the user's favourites.
        /// </summary>
        public static List<DTO_VisualUnit> GetFavVisualUnits(int dashBoardId, int userId)
        {
            return Query<DTO_VisualUnit>(@"SELECT DISTINCT v.[Id] AS VisualUnitId, v.[Name] FROM [VisualUnit] v INNER JOIN [UserVisualUnit] u ON u.[VisualUnitId] = v.[Id]
                                           WHERE v.[Deleted] = 'N' AND u.[MyFav] = @added AND u.[UserId] = @userId ORDER BY v.[Id]",
                new Dictionary<string, object> { { "added", (int)Favourite.Added }, { "userId", userId } });
        }

        /// <summary>
        /// Gives the visual units the display order of their place in the list.
        /// </summary>
        public static bool ReorderDashBoardVUs(int dashBoardId, List<int> visualUnitIds)
        {
            for (int i = 0; i < (visualUnitIds ?? new List<int>()).Count; i++)
                Execute("UPDATE [DashBoardVisualUnits] SET [DisplayOrder] = @order WHERE [DashBoardId] = @dashBoardId AND [VisualUnitId] = @visualUnitId",
                    new Dictionary<string, object> { { "order", i + 1 }, { "dashBoardId", dashBoardId }, { "visualUnitId", visualUnitIds[i] } });
            return true;
        }

        /// <summary>
        /// Locks the visual units (their privacy lock); the rows written.
        /// </summary>
        public static int LockReport(List<DTO_VisualUnit> visualUnits)
        {
            int rows = 0;
            foreach (DTO_VisualUnit visualUnit in visualUnits)
            {
                rows += Execute("UPDATE [VisualUnit] SET [PrivacyLock] = @locked WHERE [Id] = @id",
                    new Dictionary<string, object> { { "locked", (int)PrivacyLock.Locked }, { "id", visualUnit.VisualUnitId } });
                VisualUnitDAL.DeCacheVisualUnit(visualUnit.VisualUnitId);
            }
            return rows;
        }

        /// <summary>
        /// Drops the cached visual units of the workspace.
        /// </summary>
        public static void ClearDashboardCache(int dashBoardId)
        {
            foreach (DTO_VisualUnit visualUnit in GetDashBoardVisualUnits(dashBoardId))
                VisualUnitDAL.DeCacheVisualUnit(visualUnit.VisualUnitId);
        }

        /// <summary>
        /// Puts a visual unit on a workspace at the display order given (once); the rows written.
        /// </summary>
        public static int AddVisualUnitToDashBoard(int dashBoardId, int visualUnitId, int displayOrder)
        {
            return Execute(@"INSERT INTO [DashBoardVisualUnits] ([DashBoardId], [VisualUnitId], [DisplayOrder])
                             SELECT @dashBoardId, @visualUnitId, @displayOrder
                             WHERE NOT EXISTS (SELECT 1 FROM [DashBoardVisualUnits] WHERE [DashBoardId] = @dashBoardId AND [VisualUnitId] = @visualUnitId)",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "visualUnitId", visualUnitId }, { "displayOrder", displayOrder } });
        }

        public static int RemoveVisualUnitFromDashBoard(int dashBoardId, int visualUnitId)
        {
            return Execute("DELETE FROM [DashBoardVisualUnits] WHERE [DashBoardId] = @dashBoardId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId }, { "visualUnitId", visualUnitId } });
        }
    }
}
