using System.Data;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.BusinessLayer.RunVUBL;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// A visual unit run over rows the test inserted: the SQL built from its metadata, the shaped table and single value,
    /// filters, the drill-through rows behind a data point, and the errors, on a fresh stand-in database.
    /// Visits: North 10 + 20 minutes, South 5.
    /// </summary>
    public class VisualUnitRunRulesTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();
        private readonly DTO_MetaData minutes, site;

        public VisualUnitRunRulesTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            UserPreferencesDAL.Initialize();
            AppSettingDAL.Initialize();
            MetaDataDAL.Initialize("test", "test");
            MetadataDrillThruDAL.Initialize();
            VisualUnitDAL.Initialize("test", "test");
            SchemaInitDAL.Initialize_TargetsSchema();
            VisitsData.Insert();
            minutes = MetaDataDAL.GetMetaDataWithColumnDetails(700).Single();
            site = MetaDataDAL.GetMetaDataWithColumnDetails(701).Single();
        }

        public void Dispose() => database.Dispose();

        private DDTO_VisualUnit SumOfMinutes(bool bySite, string siteFilter = null)
        {
            var visualUnit = new DDTO_VisualUnit { Id = 1, Name = "Minutes" };
            visualUnit.MeasureList.Add(new DDTO_VisualUnitDetail { MetaData = minutes, MetaDataId = 700, AggregateFunction = HLAggregateFunction.Sum, AxisType = "M" });
            if (bySite)
                visualUnit.XAxisList.Add(new DDTO_VisualUnitDetail { MetaData = site, MetaDataId = 701, AxisType = "X" });
            if (siteFilter != null)
                visualUnit.FilterableList.Add(new DDTO_VisualUnitDetail { MetaData = site, MetaDataId = 701, AxisType = "F", FilterValue = siteFilter });
            return visualUnit;
        }

        /// <summary>
        /// The visual unit as the business layer holds it (its details with their metadata), for shaping its data.
        /// </summary>
        private static DTO_VisualUnit AsDefined(DDTO_VisualUnit run)
        {
            var visualUnit = new DTO_VisualUnit { VisualUnitId = run.Id, Name = run.Name };
            visualUnit.MeasureList.AddRange(run.MeasureList.Select(m => new DTO_VisualUnitDetail { MetaData = m.MetaData, MetaDataId = m.MetaDataId, AggregateFunction = m.AggregateFunction, AxisType = "M", UserRubric = new DTO_Rubric() }));
            visualUnit.XAxisList.AddRange(run.XAxisList.Select(d => new DTO_VisualUnitDetail { MetaData = d.MetaData, MetaDataId = d.MetaDataId, AxisType = "X" }));
            return visualUnit;
        }

        [Fact]
        public void MinutesSummedPerSite_ExcludingASite_AreShapedIntoTableRows_AndAllSitesIntoOneSingleValue()
        {
            DDTO_VisualUnit bySite = SumOfMinutes(true, "[EXCLUDE] [ANY] [South]");
            DataSet data = new VisualUnitDAL().RunVisualUnitWithParams(null, bySite, 700).VisualUnitData;
            DataRow north = Assert.Single(data.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal(30, ConvertToInt32(north[data.Tables[0].Columns.Count - 1]));

            DTO_BuildVisualUnitDataOutput table = RunVisualUnitBase.BuildVisualUnitData(new DTO_BuildVisualUnitDataInput { VisualUnit = AsDefined(bySite), VisualUnitData = data }, null, null, null);
            Assert.Equal((1, false), (table.TotalRows, table.IsSingleVU));
            Assert.Contains("<td>North</td>", table.DataDisplayAsHtml);

            DDTO_VisualUnit total = SumOfMinutes(false);
            DTO_BuildVisualUnitDataOutputAPI single = Assert.Single(RunVisualUnitBase.BuildSVU(AsDefined(total), new VisualUnitDAL().RunVisualUnitWithParams(null, total, 700).VisualUnitData));
            Assert.Equal(35, single.MeasureValue);
        }

        [Fact]
        public void AReportsValues_AreWrittenByTheirType_ASmallDoubleWithItsDecimals_AndAnAgeInDaysInYearsOrMonths()
        {
            Assert.Equal(("3.75", "12.50", "1,234"), (RunVUHelper.GetFormattedDataPoint(HLDataType.Double, 3.75, true), RunVUHelper.GetFormattedDataPoint(HLDataType.Double, 12.5, true),
                RunVUHelper.GetFormattedDataPoint(HLDataType.Double, 1234, true)));
            Assert.Equal(("2 yrs", "1.5 mth", "20 day"), (RunVUHelper.GetFormattedDataPoint(HLDataType.Age, 730, true), RunVUHelper.GetFormattedDataPoint(HLDataType.Age, 45, true),
                RunVUHelper.GetFormattedDataPoint(HLDataType.Age, 20, true)));
        }

        [Fact]
        public void AFilterThatMatchesNothing_GivesNoRows_AndAReportWithoutMeasureOrDimension_IsRefused()
        {
            Assert.Empty(new VisualUnitDAL().RunVisualUnitWithParams(null, SumOfMinutes(true, "[INCLUDE] [ANY] [Nowhere]"), 700).VisualUnitData.Tables[0].Rows);
            Assert.Throws<ValtaTo.Utilities.FoundationsException>(() => new VisualUnitDAL().RunVisualUnitWithParams(null, new DDTO_VisualUnit { Id = 2, Name = "Empty" }, 700));
        }

        [Fact]
        public void DrillingIntoOneSite_GivesItsVisits_WithTheDrillThroughSetsColumnsInTheirOrder()
        {
            MetadataDrillThruDAL.InsertNewMDS(new DTO_MetadataDrillThruSet { Id = 1, Name = "Visits", DrillThruType = "Visit", FactGroupName = "Visits", FromTableQuery = "fact_Visit", isDefault = 1 });
            MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(new DTO_MetadataDrillThruColumn { MetaDataDrillThruSetId = 1, MetaDataId = 700, FieldName = "Minutes", DisplayOrder = 10, fk_ocvid = -1 });
            MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(new DTO_MetadataDrillThruColumn { MetaDataDrillThruSetId = 1, MetaDataId = 701, FieldName = "Site", DisplayOrder = 5, fk_ocvid = -1 });
            BaseDAL.Execute("INSERT INTO [MetaDataFactGroup] ([FactGroupName]) VALUES ('Visits')");
            BaseDAL.Execute("UPDATE [MetaDataTable] SET [fk_FactGroup] = 1");
            SchemaInitDAL.migrate_data();
            SchemaInitDAL.UpdateMetaDataFKs();

            DataTable rows = new VisualUnitDAL().RunVisualUnitWithParams(null, SumOfMinutes(true, "[INCLUDE] [ANY] [North]"), 700, true, -1).VisualUnitData.Tables[0];
            Assert.Equal(new[] { "Site", "Minutes" }, rows.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c == "Site" || c == "Minutes"));
            Assert.Equal(new[] { 10, 20 }, rows.Rows.Cast<DataRow>().Select(r => ConvertToInt32(r["Minutes"])).OrderBy(m => m));
        }
    }
}
