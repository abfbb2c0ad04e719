using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Each user's own view of a visual unit (UserVisualUnit: viewer type, chart and table settings, collapsed,
    /// e-mailed, favourite) and the user's rubrics on its measures (UserVisualUnitDetail). An instance carries one
    /// user's settings for one visual unit, to write with UpdateUserVisualUnit.
    /// </summary>
    public class UserVisualUnitDAL : BaseDAL
    {
        private const string UserVisualUnitColumns = @"[VisualUnitId] AS _internal_vuid, [ViewerType], [IncludeInEmail], [MyFav], [ChartSettings] AS ChartSettingsJson,
                                                       [ChartSwitch] AS ChartSwitchJson, [TableSettings] AS TableSettingsJson";

        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public string IncludeInEmail { get; set; }
        public int MyFav { get; set; }

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("UserVisualUnit", @"CREATE TABLE [UserVisualUnit] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [VisualUnitId] INT NOT NULL,
                [ViewerType] INT NOT NULL DEFAULT (0),
                [Collapsed] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [IncludeInEmail] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [MyFav] INT NOT NULL DEFAULT (0),
                [ChartSettings] NVARCHAR(MAX) NULL,
                [ChartSwitch] NVARCHAR(MAX) NULL,
                [TableSettings] NVARCHAR(MAX) NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("UserVisualUnitDetail", @"CREATE TABLE [UserVisualUnitDetail] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [VisualUnitId] INT NOT NULL,
                [MetaDataId] INT NOT NULL,
                [AxisType] NVARCHAR(32) NULL,
                [AggregateFunction] NVARCHAR(64) NULL,
                [RubricId] INT NOT NULL)");
        }

        /// <summary>
        /// Writes this user's settings for the visual unit (those given), or, for all users, the settings of everyone's rows; the rows written.
        /// </summary>
        public int UpdateUserVisualUnit(bool updateAllUsers)
        {
            if (!updateAllUsers)
                CheckAndInsertDefaultRow(UserId, VisualUnitId);
            var assignments = new List<string> { "[ViewerType] = @viewerType", "[LastUpdatedOn] = @now" };
            var parameters = new Dictionary<string, object> { { "userId", UserId }, { "visualUnitId", VisualUnitId }, { "viewerType", (int)ViewerType }, { "now", DateTime.Now } };
            if (ChartSwitch != null) { assignments.Add("[ChartSwitch] = @chartSwitch"); parameters["chartSwitch"] = JsonConvert.SerializeObject(ChartSwitch); }
            if (ChartSettings != null) { assignments.Add("[ChartSettings] = @chartSettings"); parameters["chartSettings"] = JsonConvert.SerializeObject(ChartSettings); }
            if (TableSettings != null) { assignments.Add("[TableSettings] = @tableSettings"); parameters["tableSettings"] = JsonConvert.SerializeObject(TableSettings); }
            if (!string.IsNullOrEmpty(IncludeInEmail)) { assignments.Add("[IncludeInEmail] = @includeInEmail"); parameters["includeInEmail"] = IncludeInEmail; }
            if (MyFav != 0) { assignments.Add("[MyFav] = @myFav"); parameters["myFav"] = MyFav; }
            return Execute("UPDATE [UserVisualUnit] SET " + string.Join(", ", assignments) + " WHERE [VisualUnitId] = @visualUnitId" + (updateAllUsers ? "" : " AND [UserId] = @userId"), parameters);
        }

        public static bool CheckIfDefaultRowExists(int userId, int visualUnitId)
        {
            return Query<int>("SELECT COUNT(*) FROM [UserVisualUnit] WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId } }).First() > 0;
        }

        /// <summary>
        /// Gives the user a row for the visual unit, with its default viewer type, unless there is one.
        /// </summary>
        public static void CheckAndInsertDefaultRow(int userId, int visualUnitId)
        {
            Execute(@"INSERT INTO [UserVisualUnit] ([UserId], [VisualUnitId], [ViewerType], [LastUpdatedOn])
                      SELECT @userId, @visualUnitId, ISNULL((SELECT v.[ViewerType] FROM [VisualUnit] v WHERE v.[Id] = @visualUnitId), 0), @now
                      WHERE NOT EXISTS (SELECT 1 FROM [UserVisualUnit] WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId)",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The user's settings for the visual unit (the visual unit's own when the user has none), with the visual unit itself
        /// (basevu) and its details on their axes; null when there is no such visual unit.
        /// </summary>
        public static DTO_UserVisualUnit GetUserVisualUnit(int userId, int visualUnitId)
        {
            DTO_VisualUnit visualUnit = VisualUnitDAL.GetVisualUnit(visualUnitId);
            if (visualUnit == null)
                return null;
            List<DTO_VisualUnitDetail> details = VisualUnitDetailDAL.GetVisualUnitDetail(visualUnitId);
            visualUnit.MeasureList = details.Where(d => d.AxisType == "M").ToList();
            visualUnit.XAxisList = details.Where(d => d.AxisType == "X" || d.AxisType == "D").ToList();
            visualUnit.YAxisList = details.Where(d => d.AxisType == "Y").ToList();
            visualUnit.FilterableList = details.Where(d => d.AxisType == "F").ToList();
            DTO_UserVisualUnit userVisualUnit = Query<DTO_UserVisualUnit>("SELECT " + UserVisualUnitColumns + " FROM [UserVisualUnit] WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId } }).FirstOrDefault() ?? new DTO_UserVisualUnit(visualUnit);
            userVisualUnit.basevu = visualUnit;
            return userVisualUnit;
        }

        /// <summary>
        /// The visual units of a workspace, in their order on it; of the pseudo-workspaces -4 and -2, the user's mailed reports
        /// and favourites.
        /// </summary>
        public static List<int> GetBriefUVUIdList(int userId, int dashBoardId)
        {
            string pseudo = PseudoWorkspace(dashBoardId);
            if (pseudo != null)
                return Query<int>(@"SELECT u.[VisualUnitId] FROM [UserVisualUnit] u INNER JOIN [VisualUnit] v ON v.[Id] = u.[VisualUnitId]
                                    WHERE u.[UserId] = @userId AND v.[Deleted] = 'N' AND u." + pseudo + " ORDER BY u.[VisualUnitId]",
                    new Dictionary<string, object> { { "userId", userId } });
            return Query<int>(@"SELECT dv.[VisualUnitId] FROM [DashBoardVisualUnits] dv INNER JOIN [VisualUnit] v ON v.[Id] = dv.[VisualUnitId]
                                WHERE dv.[DashBoardId] = @dashBoardId AND v.[Deleted] = 'N' ORDER BY dv.[DisplayOrder], dv.[VisualUnitId]",
                new Dictionary<string, object> { { "dashBoardId", dashBoardId } });
        }

        /// <summary>
        /// Which of a user's settings rows belong to the pseudo-workspace: -4, the mailed reports; -2, the favourites; null for
        /// a workspace.
        /// </summary>
        private static string PseudoWorkspace(int dashBoardId) =>
            dashBoardId == -4 ? "[IncludeInEmail] <> 'N'" : dashBoardId == -2 ? "[MyFav] = " + (int)Favourite.Added : null;

        /// <summary>
        /// The user's settings for the visual units of a workspace that the user has settings for; of the pseudo-workspaces
        /// -4, the reports mailed to the user (KMIs), and -2, the user's favourites.
        /// </summary>
        public static List<DTO_UserVisualUnit> GetUserVisualUnitsInfo(int userId, int dashBoardId)
        {
            string which = PseudoWorkspace(dashBoardId) ?? "[VisualUnitId] IN (SELECT dv.[VisualUnitId] FROM [DashBoardVisualUnits] dv WHERE dv.[DashBoardId] = @dashBoardId)";
            return Query<DTO_UserVisualUnit>("SELECT " + UserVisualUnitColumns + " FROM [UserVisualUnit] WHERE [UserId] = @userId AND " + which,
                new Dictionary<string, object> { { "userId", userId }, { "dashBoardId", dashBoardId } });
        }

        public static int UpdateUserVisualUnit_Collapsed(int userId, int visualUnitId, string collapsed)
        {
            CheckAndInsertDefaultRow(userId, visualUnitId);
            return Execute("UPDATE [UserVisualUnit] SET [Collapsed] = @collapsed, [LastUpdatedOn] = @now WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId }, { "collapsed", collapsed }, { "now", DateTime.Now } });
        }

        public static int AddToFavVisualUnit(int userId, int visualUnitId)
        {
            CheckAndInsertDefaultRow(userId, visualUnitId);
            return SetFavourite(userId, visualUnitId, Favourite.Added);
        }

        public static int RemoveMyFavVUFromDashBoard(int userId, int visualUnitId)
        {
            return SetFavourite(userId, visualUnitId, Favourite.Unconfigured);
        }

        /// <summary>
        /// Sends the visual unit in the user's e-mailed reports at a frequency (D, W, M) or not (N).
        /// </summary>
        public static int ToggleIncludeInEmail(int userId, int visualUnitId, string toggle)
        {
            CheckAndInsertDefaultRow(userId, visualUnitId);
            return Execute("UPDATE [UserVisualUnit] SET [IncludeInEmail] = @toggle, [LastUpdatedOn] = @now WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId }, { "toggle", string.IsNullOrEmpty(toggle) ? "N" : toggle.Substring(0, 1).ToUpperInvariant() }, { "now", DateTime.Now } });
        }

        public static List<int> GetAllUsersUsingVU(int visualUnitId)
        {
            return Query<int>("SELECT DISTINCT [UserId] FROM [UserVisualUnit] WHERE [VisualUnitId] = @visualUnitId", new Dictionary<string, object> { { "visualUnitId", visualUnitId } });
        }

        public static void DeleteUserVUList(List<int> visualUnitIds)
        {
            foreach (int visualUnitId in visualUnitIds)
            {
                var parameters = new Dictionary<string, object> { { "visualUnitId", visualUnitId } };
                Execute("DELETE FROM [UserVisualUnit] WHERE [VisualUnitId] = @visualUnitId", parameters);
                Execute("DELETE FROM [UserVisualUnitDetail] WHERE [VisualUnitId] = @visualUnitId", parameters);
            }
        }

        /// <summary>
        /// Drops the user's rubric on a measure of the visual unit (everyone's, in bulk).
        /// </summary>
        public static int DeleteUserRubric(DTO_ModifyVURubric request, int userId, bool bulkDelete)
        {
            return Execute("DELETE FROM [UserVisualUnitDetail] WHERE [VisualUnitId] = @visualUnitId AND [MetaDataId] = @metaDataId" + (bulkDelete ? "" : " AND [UserId] = @userId"),
                new Dictionary<string, object> { { "visualUnitId", request.VisualUnitId }, { "metaDataId", request.MetaDataId }, { "userId", userId } });
        }

        public int InsertUserVisualUnitDetail(DTO_UserVisualUnitDetail detail)
        {
            return Execute(@"INSERT INTO [UserVisualUnitDetail] ([UserId], [VisualUnitId], [MetaDataId], [AxisType], [AggregateFunction], [RubricId])
                             VALUES (@userId, @visualUnitId, @metaDataId, @axisType, @aggregate, @rubricId)",
                new Dictionary<string, object>
                {
                    { "userId", detail.UserId }, { "visualUnitId", detail.VisualUnitId }, { "metaDataId", detail.MetaDataId }, { "axisType", detail.AxisType },
                    { "aggregate", detail.AggregateFunction }, { "rubricId", detail.RubricId }
                });
        }

        /// <summary>
        /// Points the user's measure of a visual unit at a rubric.
        /// </summary>
        public int UpdateUserVisualUnitDetail(int userId, int visualUnitId, int metaDataId, int rubricId, string aggregateFunction)
        {
            return Execute(@"UPDATE [UserVisualUnitDetail] SET [RubricId] = @rubricId, [AggregateFunction] = @aggregate
                             WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId AND [MetaDataId] = @metaDataId",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId }, { "metaDataId", metaDataId }, { "rubricId", rubricId }, { "aggregate", aggregateFunction } });
        }

        private static int SetFavourite(int userId, int visualUnitId, Favourite favourite)
        {
            return Execute("UPDATE [UserVisualUnit] SET [MyFav] = @myFav, [LastUpdatedOn] = @now WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId",
                new Dictionary<string, object> { { "userId", userId }, { "visualUnitId", visualUnitId }, { "myFav", (int)favourite }, { "now", DateTime.Now } });
        }
    }
}
