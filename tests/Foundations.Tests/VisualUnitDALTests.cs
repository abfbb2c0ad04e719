using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Visual units, their details, and users' favourites, on a fresh stand-in database.
    /// </summary>
    public class VisualUnitDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public VisualUnitDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            VisualUnitDAL.Initialize("test", "test");
            UserVisualUnitDAL.Initialize();
            DashBoardDAL.Initialize("test");
        }

        public void Dispose() => database.Dispose();

        private static int Create(string name, PrivacyLock privacy, int owner, VisualUnitViewerType viewerType = VisualUnitViewerType.Table, string guid = null) =>
            VisualUnitDAL.Create(new DTO_VisualUnit { Name = name, PrivacyLock = privacy, UserId = owner, UpdatedByUserId = owner, ViewerType = viewerType, AppGUID = guid, Preview = "N" }, null);

        [Fact]
        public void AVisualUnit_WithItsDetails_IsFoundByGuidNameAndViewerType_AndItsDetailsReordered()
        {
            int id = Create("Visits per site", PrivacyLock.Open, 1, VisualUnitViewerType.Bar, "guid-visits");
            var details = new VisualUnitDetailDAL();
            int measure = details.Create(new DTO_VisualUnitDetail { MetaDataId = 500, AxisType = "M", AggregateFunction = HLAggregateFunction.Sum, DisplayOrder = 0 }, id);
            details.Create(new DTO_VisualUnitDetail { MetaDataId = 501, AxisType = "X", MetaDataBin = new DTO_MetaDataBin { Id = 90905 } }, id);

            Assert.Equal(id, VisualUnitDAL.GetVisualUnitByGuid("guid-visits").VisualUnitId);
            Assert.Equal("Visits per site", VisualUnitDAL.GetVisualUnitByName("Visits per site").Name);
            Assert.Equal(id, Assert.Single(VisualUnitDAL.GetVisualUnitByGuidAndViewerType((int)VisualUnitViewerType.Bar, new[] { "guid-visits", "other" })).VisualUnitId);
            Assert.Empty(VisualUnitDAL.GetVisualUnitByGuidAndViewerType((int)VisualUnitViewerType.Pie, new[] { "guid-visits" }));

            Assert.Equal(1, VisualUnitDetailDAL.UpdateVisualUnitDetails(measure, 7));
            List<DTO_VisualUnitDetail> read = details.GetVisualUnitDetails(id);
            Assert.Equal(7, read.Single(d => d.AxisType == "M").DisplayOrder);
            Assert.Equal(HLAggregateFunction.Sum, read.Single(d => d.AxisType == "M").AggregateFunction);
            Assert.Equal(90905, read.Single(d => d.AxisType == "X").MetaDataBin.Id);
        }

        [Fact]
        public void ADeletedVisualUnit_IsListedAsDeleted_ReadAsDeletedById_AndNotFoundByName()
        {
            int id = Create("Old report", PrivacyLock.Open, 1);
            VisualUnitDAL.GetVisualUnit(id);

            Assert.Equal(1, new VisualUnitDAL().DeleteVisualUnit(id));
            Assert.Equal("Y", VisualUnitDAL.GetVisualUnit(id).Deleted);
            Assert.Null(VisualUnitDAL.GetVisualUnitByName("Old report"));
            Assert.Equal(new[] { id }, VisualUnitDAL.GetDeletedReports());
        }

        [Fact]
        public void AFavourite_IsAddedForAUser_AndRemoved()
        {
            int id = Create("Favourite report", PrivacyLock.Open, 1);

            Assert.Equal(1, UserVisualUnitDAL.AddToFavVisualUnit(3, id));
            Assert.Equal((int)Favourite.Added, UserVisualUnitDAL.GetUserVisualUnit(3, id).MyFav);
            // a user without settings of its own has the visual unit's, with the visual unit itself
            DTO_UserVisualUnit other = UserVisualUnitDAL.GetUserVisualUnit(4, id);
            Assert.Equal((0, "Favourite report"), (other.MyFav, other.basevu.Name));
            Assert.Equal(1, UserVisualUnitDAL.RemoveMyFavVUFromDashBoard(3, id));
            Assert.Equal((int)Favourite.Unconfigured, UserVisualUnitDAL.GetUserVisualUnit(3, id).MyFav);
        }

        [Fact]
        public void TheBriefList_HidesOthersPrivateReports_UnlessAllAreAsked_AndFiltersByViewerAndText()
        {
            Create("Open visits", PrivacyLock.Open, 1);
            Create("My private visits", PrivacyLock.Private, 2);
            Create("Their private visits", PrivacyLock.Private, 1);
            Create("Single visit count", PrivacyLock.Open, 1, VisualUnitViewerType.SingleValue);
            var user = new DTO_User { Id = 2 };

            Assert.Equal(new[] { "My private visits", "Open visits", "Single visit count" },
                VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Private, VisualUnitViewerType.UNKNOWN, "visit", user).Select(v => v.name));
            Assert.Equal(4, VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Invalid, VisualUnitViewerType.UNKNOWN, "", user).Count());
            Assert.Equal("Single visit count", Assert.Single(VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Private, VisualUnitViewerType.SingleValue, "", user)).name);
            Assert.Equal("Open visits", Assert.Single(VisualUnitDAL.GetBriefVisualUnitList(PrivacyLock.Private, VisualUnitViewerType.UNKNOWN, "open", user)).name);
        }
    }
}
