using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The visits of VisitsData (the Minutes field a new report's default measure), and the bootstrap user's report
    /// "Minutes by site" (the sum of the minutes per site) in its open workspace "Reports": made once, through the data
    /// and business layers, for the report jobs to run over HTTP.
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
                Foundations.Tests.VisitsData.Insert();
                BaseDAL.Execute("UPDATE [MetaDataPaletteConfiguration] SET [AddNewVUDefault] = 'Y', [Measurable] = 'Y' WHERE [FieldKey] = 700");
                lock (BaseDAL.Caches)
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
