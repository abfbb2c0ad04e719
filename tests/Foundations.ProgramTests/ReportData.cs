using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// Visits to sites (North 10 + 20 minutes, South 5) with their metadata, and the bootstrap user's report "Minutes by
    /// site" (the sum of the minutes per site) in its open workspace "Reports": made once, through the data and business
    /// layers, for the report jobs to run over HTTP.
    /// </summary>
    public static class ReportData
    {
        private static readonly SemaphoreSlim once = new SemaphoreSlim(1);
        private static (int VisualUnitId, int WorkspaceId, string WorkspaceGuid)? made;

        public static async Task<(int VisualUnitId, int WorkspaceId, string WorkspaceGuid)> Make(Site site)
        {
            await once.WaitAsync();
            try
            {
                if (made != null)
                    return made.Value;
                string admin = await site.AdminToken();
                BaseDAL.Execute("CREATE TABLE [fact_Visit] ([VisitId] INT PRIMARY KEY, [SiteId] INT, [Minutes] INT)");
                BaseDAL.Execute("CREATE TABLE [dim_Site] ([Id] INT PRIMARY KEY, [Name] NVARCHAR(64))");
                BaseDAL.Execute("INSERT INTO [dim_Site] VALUES (1, 'North'), (2, 'South')");
                BaseDAL.Execute("INSERT INTO [fact_Visit] VALUES (1, 1, 10), (2, 1, 20), (3, 2, 5)");
                BaseDAL.Execute("INSERT INTO [MetaDataTable] ([TableName], [PrimaryKeyName], [AliasName], [TableType]) VALUES ('fact_Visit', 'VisitId', 'fv', 'Fact'), ('dim_Site', 'Id', 'ds', 'Dimension')");
                BaseDAL.Execute(@"INSERT INTO [MetaDataField] ([FieldKey], [ColumnName], [TableName], [FactTableName], [FactTableJoinKey], [FactGroupName])
                                  VALUES (700, 'Minutes', 'fact_Visit', 'fact_Visit', 'VisitId', 'Visits'), (701, 'Name', 'dim_Site', 'fact_Visit', 'SiteId', 'Visits')");
                BaseDAL.Execute("INSERT INTO [MetaDataPaletteConfiguration] ([FieldKey], [CategoryName], [FieldName], [DataType]) VALUES (700, 'Visits', 'Minutes', 'Number'), (701, 'Visits', 'Site', 'String')");
                BaseDAL.Execute("UPDATE [MetaDataPaletteConfiguration] SET [AddNewVUDefault] = 'Y', [Measurable] = 'Y' WHERE [FieldKey] = 700");
                SchemaInitDAL.UpdateMetaDataFKs();
                BaseDAL.Caches.Clear();

                DTO_User owner = UserBL.GetUserByEmail(UserBL.BootstrapUserEmail, false);
                int visualUnitId = VisualUnitDAL.Create(new DTO_VisualUnit
                {
                    Name = "Minutes by site", UserId = owner.Id, UpdatedByUserId = owner.Id, ViewerType = VisualUnitViewerType.Table, PrivacyLock = PrivacyLock.NotLocked,
                    Preview = "N", AllowDrillThru = "Y"
                }, null);
                new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 700, AxisType = "M", AggregateFunction = HLAggregateFunction.Sum, AllowDrillThru = "Y" }, visualUnitId);
                new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 701, AxisType = "X", DisplayOrder = 1 }, visualUnitId);
                JObject workspace = await site.Call(HttpMethod.Post, "/API/v3/Workspace", Site.Form(("Name", "Reports"), ("Description", "Visits"), ("PrivacyLock", ((int)PrivacyLock.Open).ToString())), admin);
                int workspaceId = (int)workspace["data"]["dashBoardId"];
                DashBoardDetailBL.AddVisualUnitToDashBoard(visualUnitId, workspaceId, owner);
                made = (visualUnitId, workspaceId, (string)workspace["data"]["Guid"]);
                return made.Value;
            }
            finally
            {
                once.Release();
            }
        }
    }
}
