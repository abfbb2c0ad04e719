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
    /// Visual units (VisualUnit): a report's name, owner, privacy, default viewer and settings; a deleted one keeps
    /// its row with Deleted 'Y' until the cleanup removes it. Their details are VisualUnitDetailDAL's; running one
    /// is VisualUnitDAL.Query.cs's.
    /// </summary>
    public partial class VisualUnitDAL : BaseDAL
    {
        private const string VisualUnitColumns = @"[Id] AS VisualUnitId, [Name], [Description], [AppGUID], [UserId], [UpdatedByUserId], [ViewerType], [Preview], [Deleted],
                                                   [AllowDrillThru], [RefreshInterval], [PrivacyLock], [CustomSQL], [CustomDTSQL], [IsEnabledAutoNavigation], [DrillthruPageSize],
                                                   [ChartVariationType], [ChartSettings] AS ChartSettingsJson, [ChartSwitch] AS ChartSwitchJson, [TableSettings] AS TableSettingsJson,
                                                   [CreatedOn], [LastUpdatedOn]";

        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            SchemaInitHelper.check_create_table("VisualUnit", @"CREATE TABLE [VisualUnit] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(256) NULL,
                [Description] NVARCHAR(1024) NULL,
                [AppGUID] NVARCHAR(128) NULL,
                [App] NVARCHAR(128) NULL,
                [AppSection] NVARCHAR(128) NULL,
                [AppVUType] NVARCHAR(64) NULL,
                [UserId] INT NOT NULL,
                [UpdatedByUserId] INT NOT NULL,
                [ViewerType] INT NOT NULL DEFAULT (0),
                [Preview] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [Deleted] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [AllowDrillThru] NVARCHAR(1) NOT NULL DEFAULT ('Y'),
                [RefreshInterval] INT NOT NULL DEFAULT (0),
                [PrivacyLock] INT NOT NULL DEFAULT (0),
                [CustomSQL] NVARCHAR(MAX) NULL,
                [CustomDTSQL] NVARCHAR(MAX) NULL,
                [IsEnabledAutoNavigation] BIT NOT NULL DEFAULT (0),
                [DrillthruPageSize] INT NOT NULL DEFAULT (0),
                [ChartVariationType] NVARCHAR(64) NULL,
                [ChartSettings] NVARCHAR(MAX) NULL,
                [ChartSwitch] NVARCHAR(MAX) NULL,
                [TableSettings] NVARCHAR(MAX) NULL,
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("VisualUnitPerformance", @"CREATE TABLE [VisualUnitPerformance] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [VisualUnitId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [DbTimeInMillisecs] INT NOT NULL,
                [RunOn] DATETIME NOT NULL)");
            VisualUnitDetailDAL.Initialize();
        }

        /// <summary>
        /// Records a visual unit; its id.
        /// </summary>
        public static int Create(DTO_VisualUnit visualUnit, string app)
        {
            var parameters = Parameters(visualUnit);
            parameters["app"] = app;
            return ExecuteAndReturnIdentity(@"INSERT INTO [VisualUnit] ([Name], [Description], [AppGUID], [App], [UserId], [UpdatedByUserId], [ViewerType], [Preview], [Deleted], [AllowDrillThru],
                                                  [RefreshInterval], [PrivacyLock], [CustomSQL], [CustomDTSQL], [IsEnabledAutoNavigation], [DrillthruPageSize], [ChartVariationType],
                                                  [ChartSettings], [ChartSwitch], [TableSettings], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@name, @description, @appGuid, @app, @userId, @updatedByUserId, @viewerType, @preview, @deleted, @allowDrillThru,
                                                  @refreshInterval, @privacyLock, @customSQL, @customDTSQL, @autoNavigation, @drillthruPageSize, @chartVariationType,
                                                  @chartSettings, @chartSwitch, @tableSettings, @now, @now)", parameters);
        }

        /// <summary>
        /// Writes a visual unit's definition; 1 when it was written.
        /// </summary>
        public int Update(DTO_VisualUnit visualUnit)
        {
            int rows = Execute(@"UPDATE [VisualUnit] SET [Name] = @name, [Description] = @description, [AppGUID] = @appGuid, [UpdatedByUserId] = @updatedByUserId, [ViewerType] = @viewerType,
                                     [Preview] = @preview, [AllowDrillThru] = @allowDrillThru, [RefreshInterval] = @refreshInterval, [PrivacyLock] = @privacyLock,
                                     [CustomSQL] = @customSQL, [CustomDTSQL] = @customDTSQL, [IsEnabledAutoNavigation] = @autoNavigation, [DrillthruPageSize] = @drillthruPageSize,
                                     [ChartVariationType] = @chartVariationType, [ChartSettings] = @chartSettings, [ChartSwitch] = @chartSwitch, [TableSettings] = @tableSettings,
                                     [LastUpdatedOn] = @now
                                 WHERE [Id] = @id", Parameters(visualUnit));
            DeCacheVisualUnit(visualUnit.VisualUnitId);
            return rows;
        }

        /// <summary>
        /// Makes the visual unit's viewer type its default; the rows written.
        /// </summary>
        public static int UpdateDefaultViewerType(DTO_VisualUnit visualUnit)
        {
            DeCacheVisualUnit(visualUnit.VisualUnitId);
            return Execute("UPDATE [VisualUnit] SET [ViewerType] = @viewerType WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", visualUnit.VisualUnitId }, { "viewerType", (int)visualUnit.ViewerType } });
        }

        /// <summary>
        /// A visual unit, deleted ones too (Deleted = 'Y': a deletion's audit names it); null when there is none. Read units
        /// are cached until changed, unless the cache is to be ignored (the cache is shared by the requests and the
        /// background threads: it is used under its lock).
        /// </summary>
        public static DTO_VisualUnit GetVisualUnit(int visualUnitId, bool ignoreCache = false)
        {
            string key = "VisualUnit_" + visualUnitId;
            lock (Caches)
                if (!ignoreCache && Caches.TryGetValue(key, out object cached))
                    return (DTO_VisualUnit)((DTO_VisualUnit)cached).Clone();
            DTO_VisualUnit visualUnit = Query<DTO_VisualUnit>("SELECT " + VisualUnitColumns + " FROM [VisualUnit] WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", visualUnitId } }).FirstOrDefault();
            if (visualUnit != null)
                lock (Caches)
                    Caches[key] = visualUnit.Clone();
            return visualUnit;
        }

        public static void DeCacheVisualUnit(int visualUnitId)
        {
            lock (Caches)
                Caches.Remove("VisualUnit_" + visualUnitId);
        }

        public static DTO_VisualUnit GetVisualUnitByName(string name)
        {
            return Select("[Name] = @name", new Dictionary<string, object> { { "name", name } }).FirstOrDefault();
        }

        public static DTO_VisualUnit GetVisualUnitByGuid(string appGuid)
        {
            return Select("[AppGUID] = @appGuid", new Dictionary<string, object> { { "appGuid", appGuid } }).FirstOrDefault();
        }

        public static List<DTO_VisualUnit> GetVisualUnitByGuidAndViewerType(int viewerType, string[] guids)
        {
            var parameters = new Dictionary<string, object> { { "viewerType", viewerType } };
            List<string> names = new List<string>();
            foreach (string guid in guids ?? new string[0])
            {
                names.Add("@guid" + names.Count);
                parameters[names.Last().Substring(1)] = guid;
            }
            if (names.Count == 0)
                return new List<DTO_VisualUnit>();
            return Select("[ViewerType] = @viewerType AND [AppGUID] IN (" + string.Join(", ", names) + ")", parameters);
        }

        /// <summary>
        /// The visual unit of an application by its type, with the dashboard that shows it; (-1, -1) when there is none.
        /// </summary>
        public static Tuple<int, int> GetVisualUnitByApp(string app, string appVUType)
        {
            return GetVisualUnitsOfApp("v.[App] = @app AND v.[AppVUType] = @type", new Dictionary<string, object> { { "app", app }, { "type", appVUType } })
                .DefaultIfEmpty(Tuple.Create(-1, -1)).First();
        }

        public static List<Tuple<int, int>> GetVisualUnitByAppSection(string app, string section)
        {
            return GetVisualUnitsOfApp("v.[App] = @app AND v.[AppSection] = @section", new Dictionary<string, object> { { "app", app }, { "section", section } });
        }

        /// <summary>
        /// The reports that users may find: all (Invalid), or the open ones and the user's own (any other privacy given);
        /// of a viewer type unless it is UNKNOWN; whose name or description holds the search text.
        /// </summary>
        public static IEnumerable<DTO_BriefVisualUnitInfo> GetBriefVisualUnitList(PrivacyLock privacy, VisualUnitViewerType viewerType, string search, DTO_User userContext)
        {
            var parameters = new Dictionary<string, object>
            {
                { "all", privacy == PrivacyLock.Invalid }, { "private", (int)PrivacyLock.Private }, { "userId", userContext.Id },
                { "viewerType", (int)viewerType }, { "anyViewer", viewerType == VisualUnitViewerType.UNKNOWN || viewerType == VisualUnitViewerType.All }, { "search", "%" + (search ?? string.Empty) + "%" }
            };
            return Query<DTO_BriefVisualUnitInfo>(@"SELECT v.[Id] AS id, v.[Name] AS name, v.[Description] AS description, v.[UserId] AS userId, v.[UpdatedByUserId] AS updatedByUserId,
                                                        v.[PrivacyLock] AS privacyLock, v.[ViewerType] AS viewerType, v.[CreatedOn] AS createdOn, v.[LastUpdatedOn] AS lastUpdatedOn,
                                                        CASE WHEN EXISTS (SELECT 1 FROM [VisualUnitDetail] d WHERE d.[VisualUnitId] = v.[Id] AND d.[AxisType] IN ('X', 'Y')) THEN 1 ELSE 0 END AS isSummary
                                                    FROM [VisualUnit] v
                                                    WHERE v.[Deleted] = 'N' AND v.[Preview] = 'N'
                                                      AND (@all = 1 OR v.[PrivacyLock] <> @private OR v.[UserId] = @userId)
                                                      AND (@anyViewer = 1 OR v.[ViewerType] = @viewerType)
                                                      AND (v.[Name] LIKE @search OR ISNULL(v.[Description], '') LIKE @search)
                                                    ORDER BY v.[Name]", parameters);
        }

        public int DeleteVisualUnit(int visualUnitId)
        {
            DeCacheVisualUnit(visualUnitId);
            return Execute("UPDATE [VisualUnit] SET [Deleted] = 'Y', [LastUpdatedOn] = @now WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", visualUnitId }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// Deletes the user's preview (temporary) visual units.
        /// </summary>
        public int DeleteVisualUnitPreview(int userId)
        {
            return Execute("UPDATE [VisualUnit] SET [Deleted] = 'Y' WHERE [UserId] = @userId AND [Preview] = 'Y' AND [Deleted] = 'N'",
                new Dictionary<string, object> { { "userId", userId } });
        }

        public int DeleteUserVisualUnit(int visualUnitId, int userId)
        {
            return Execute("DELETE FROM [UserVisualUnit] WHERE [VisualUnitId] = @visualUnitId AND [UserId] = @userId",
                new Dictionary<string, object> { { "visualUnitId", visualUnitId }, { "userId", userId } });
        }

        public static List<int> GetDeletedReports()
        {
            return Query<int>("SELECT [Id] FROM [VisualUnit] WHERE [Deleted] = 'Y'");
        }

        /// <summary>
        /// Reports that nothing uses: not on a workspace, not a single-value report of another, not an application's,
        /// and at least a day old.
        /// </summary>
        public static List<int> GetOrphanReports()
        {
            return Query<int>(@"SELECT v.[Id] FROM [VisualUnit] v
                                WHERE v.[Deleted] = 'N' AND ISNULL(v.[AppGUID], '') = '' AND v.[App] IS NULL AND v.[CreatedOn] < @dayAgo
                                  AND NOT EXISTS (SELECT 1 FROM [DashBoardVisualUnits] dv WHERE dv.[VisualUnitId] = v.[Id])
                                  AND NOT EXISTS (SELECT 1 FROM [VisualUnitDetail] d WHERE d.[SingleValueReportId] = v.[Id])",
                new Dictionary<string, object> { { "dayAgo", DateTime.Now.AddDays(-1) } });
        }

        public static int DeleteVisualUnitList(List<int> visualUnitIds)
        {
            return visualUnitIds.Sum(id => Execute("DELETE FROM [VisualUnit] WHERE [Id] = @id", new Dictionary<string, object> { { "id", id } }));
        }

        public List<int> GetUsersUsingVisualUnit(int visualUnitId)
        {
            return Query<int>("SELECT DISTINCT [UserId] FROM [UserVisualUnit] WHERE [VisualUnitId] = @id", new Dictionary<string, object> { { "id", visualUnitId } });
        }

        public List<int> GetDashBoardsUsingVisualUnit(int visualUnitId)
        {
            return Query<int>("SELECT DISTINCT [DashBoardId] FROM [DashBoardVisualUnits] WHERE [VisualUnitId] = @id", new Dictionary<string, object> { { "id", visualUnitId } });
        }

        /// <summary>
        /// The highest display order of the visual units on a workspace; 0 for an empty one.
        /// </summary>
        public static int getmaxDisplayorder(int dashBoardId)
        {
            return Query<int?>("SELECT MAX([DisplayOrder]) FROM [DashBoardVisualUnits] WHERE [DashBoardId] = @id", new Dictionary<string, object> { { "id", dashBoardId } })
                .FirstOrDefault() ?? 0;
        }

        /// <summary>
        /// The id of the metadata filter that a filter value names; -1 when there is none.
        /// </summary>
        public static int GetFilterIdWithFilterValue(string filterValue)
        {
            return Query<int?>("SELECT [Id] FROM [MetadataFilter] WHERE [DisplayText] = @filterValue", new Dictionary<string, object> { { "filterValue", filterValue } })
                .FirstOrDefault() ?? -1;
        }

        public static int GetFilterIdWithFilterValueAndDataType(string filterValue, string dataType)
        {
            return Query<int?>("SELECT [Id] FROM [MetadataFilter] WHERE [DisplayText] = @filterValue AND [DataType] = @dataType",
                new Dictionary<string, object> { { "filterValue", filterValue }, { "dataType", dataType } }).FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// The names of the reports whose measures take the business parameter as their target.
        /// </summary>
        public static List<string> GetReportsWithBusinessParameter(int businessParameterId)
        {
            return Query<string>(@"SELECT DISTINCT v.[Name] FROM [VisualUnit] v INNER JOIN [VisualUnitDetail] d ON d.[VisualUnitId] = v.[Id]
                                   WHERE v.[Deleted] = 'N' AND d.[BusinessParameterId] = @id ORDER BY v.[Name]",
                new Dictionary<string, object> { { "id", businessParameterId } });
        }

        /// <summary>
        /// The name of a field flagged as personally identifiable that organizes the report (rows or columns); empty when none does.
        /// </summary>
        public static string IsExistPIIMetadata(int visualUnitId)
        {
            return Query<string>(@"SELECT p.[FieldName] FROM [VisualUnitDetail] d INNER JOIN [MetaDataPaletteConfiguration] p ON p.[FieldKey] = d.[MetaDataId]
                                   WHERE d.[VisualUnitId] = @id AND d.[AxisType] IN ('X', 'Y', 'D') AND p.[IsPii] = 1",
                new Dictionary<string, object> { { "id", visualUnitId } }).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Whether another report's measure shows this report's single value.
        /// </summary>
        public static bool IsVUExistAsSingleValueReport(int visualUnitId)
        {
            return Query<int>(@"SELECT COUNT(*) FROM [VisualUnitDetail] d INNER JOIN [VisualUnit] v ON v.[Id] = d.[VisualUnitId]
                                WHERE d.[SingleValueReportId] = @id AND v.[Deleted] = 'N'", new Dictionary<string, object> { { "id", visualUnitId } }).First() > 0;
        }

        /// <summary>
        /// Drops the timings of report runs older than the days given.
        /// </summary>
        public static int DeleteOldVUPErfData(int days)
        {
            return Execute("DELETE FROM [VisualUnitPerformance] WHERE [RunOn] < @before", new Dictionary<string, object> { { "before", DateTime.Now.AddDays(-days) } });
        }

        private static List<DTO_VisualUnit> Select(string where, Dictionary<string, object> parameters)
        {
            return Query<DTO_VisualUnit>("SELECT " + VisualUnitColumns + " FROM [VisualUnit] WHERE [Deleted] = 'N' AND " + where + " ORDER BY [Id]", parameters);
        }

        private static List<Tuple<int, int>> GetVisualUnitsOfApp(string where, Dictionary<string, object> parameters)
        {
            return Query<AppVisualUnit>(@"SELECT v.[Id] AS VisualUnitId, ISNULL((SELECT MIN(dv.[DashBoardId]) FROM [DashBoardVisualUnits] dv WHERE dv.[VisualUnitId] = v.[Id]), -1) AS DashBoardId
                                          FROM [VisualUnit] v WHERE v.[Deleted] = 'N' AND " + where + " ORDER BY v.[Id]", parameters)
                .Select(row => Tuple.Create(row.VisualUnitId, row.DashBoardId)).ToList();
        }

        private static Dictionary<string, object> Parameters(DTO_VisualUnit visualUnit)
        {
            return new Dictionary<string, object>
            {
                { "id", visualUnit.VisualUnitId }, { "name", visualUnit.Name }, { "description", visualUnit.Description }, { "appGuid", visualUnit.AppGUID },
                { "userId", visualUnit.UserId }, { "updatedByUserId", visualUnit.UpdatedByUserId }, { "viewerType", (int)visualUnit.ViewerType },
                { "preview", visualUnit.Preview ?? "N" }, { "deleted", visualUnit.Deleted ?? "N" }, { "allowDrillThru", visualUnit.AllowDrillThru ?? "Y" },
                { "refreshInterval", visualUnit.RefreshInterval }, { "privacyLock", (int)visualUnit.PrivacyLock }, { "customSQL", visualUnit.CustomSQL },
                { "customDTSQL", visualUnit.CustomDTSQL }, { "autoNavigation", visualUnit.IsEnabledAutoNavigation }, { "drillthruPageSize", visualUnit.DrillthruPageSize },
                { "chartVariationType", visualUnit.ChartVariationType }, { "chartSettings", Json(visualUnit.ChartSettings) }, { "chartSwitch", Json(visualUnit.ChartSwitch) },
                { "tableSettings", Json(visualUnit.TableSettings) }, { "now", DateTime.Now }
            };
        }

        private static string Json(object settings)
        {
            return settings == null ? null : JsonConvert.SerializeObject(settings);
        }

        private class AppVisualUnit
        {
            public int VisualUnitId { get; set; }
            public int DashBoardId { get; set; }
        }
    }
}
