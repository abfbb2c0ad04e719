using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Targets and rubrics of visual units, on a fresh stand-in database.
    /// </summary>
    public class TargetRubricSnapshotDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public TargetRubricSnapshotDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            SchemaInitDAL.Initialize_TargetsSchema();
            RubricDAL.Initialize();
            UserDAL.Initialize();
            VisualUnitDAL.Initialize("test", "test");
            UserVisualUnitDAL.Initialize();
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void ATargetSavedForAUsersMeasure_IsFound_AndItsRubricRangeUpdatedAndReadBack()
        {
            var targets = new TargetDAL();
            int targetId = targets.InsertTarget(new DTO_Target { TargetInputType = (int)TargetInputType.Value, TargetType = TargetType.Under, TargetValue = 42.5f });
            targets.InsertUserVisualUnitTarget(new DTO_UserVisualUnitTarget { UserId = 3, VisualUnitId = 9, MetaDataId = 700, AggregateFunction = "Sum", SubVisualUnitId = -1, TargetId = targetId });

            Assert.Equal(targetId, targets.GetUserVisualUnitTargetInfo(3, 9, 700, HLAggregateFunction.Sum, -1).TargetId);
            Assert.Null(targets.GetUserVisualUnitTargetInfo(4, 9, 700, HLAggregateFunction.Sum, -1));
            Assert.Equal(42.5f, targets.FillTarget(targetId).TargetValue);
            Assert.Equal(TargetType.Under, targets.FillTarget(targetId).TargetType);

            var rubrics = new RubricDAL();
            int rubricId = rubrics.AddNewRubric(new DTO_Rubric { UserId = 3, MetaDataId = 700, TargetId = targetId, emailnotify = false });
            int otherTarget = targets.InsertTarget(new DTO_Target { TargetValue = 10 });
            RubricDAL.UpdateRubricRange(new DTO_Rubric { Id = rubricId, TargetId = otherTarget, emailnotify = true });
            DTO_Rubric read = RubricDAL.GetRubricByTargetAndUser(otherTarget, 3);
            Assert.Equal(rubricId, read.Id);
            Assert.True(read.emailnotify);
            Assert.Equal(new[] { rubricId }, rubrics.GetAllDueKMIRubricDetailsNew().Select(r => r.Id));
            RubricDAL.UpdateRubricLastNotified(rubricId);
            Assert.Empty(rubrics.GetAllDueKMIRubricDetailsNew());
        }

        [Fact]
        public void TheOrphanRubricCleanup_DropsOnlyTheRubricsOfTheVisualUnitsGiven()
        {
            var rubrics = new RubricDAL();
            var details = new UserVisualUnitDAL();
            int kept = rubrics.AddNewRubric(new DTO_Rubric { UserId = 3, MetaDataId = 700, TargetId = 1 });
            int dropped = rubrics.AddNewRubric(new DTO_Rubric { UserId = 3, MetaDataId = 700, TargetId = 2 });
            details.InsertUserVisualUnitDetail(new DTO_UserVisualUnitDetail { UserId = 3, VisualUnitId = 1, MetaDataId = 700, AxisType = "M", RubricId = kept });
            details.InsertUserVisualUnitDetail(new DTO_UserVisualUnitDetail { UserId = 3, VisualUnitId = 2, MetaDataId = 700, AxisType = "M", RubricId = dropped });

            Assert.Equal(1, RubricDAL.DeleteOrphanVuRubric(new List<int> { 2 }));
            Assert.NotNull(rubrics.GetRubricDetail(kept));
            Assert.Null(rubrics.GetRubricDetail(dropped));
        }
    }
}
