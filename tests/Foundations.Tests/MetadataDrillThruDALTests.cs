using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Drill-through sets, object viewers and business parameters on a fresh stand-in database with the metadata schema.
    /// </summary>
    public class MetadataDrillThruDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public MetadataDrillThruDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            AppSettingDAL.Initialize();
            UserPreferencesDAL.Initialize();
            MetaDataDAL.Initialize("test", "test");
            MetadataDrillThruDAL.Initialize();
        }

        public void Dispose() => database.Dispose();

        private static DTO_MetadataDrillThruColumn Column(int setId, string name, int displayOrder) =>
            new DTO_MetadataDrillThruColumn { MetaDataDrillThruSetId = setId, MetaDataId = displayOrder, FieldName = name, DisplayOrder = displayOrder, fk_ocvid = -1 };

        [Fact]
        public void ASet_WithItsColumns_IsReadInDisplayOrder_Updated_AndSoftDeleted()
        {
            Assert.Equal(1, MetadataDrillThruDAL.InsertNewMDS(new DTO_MetadataDrillThruSet { Id = 0, Name = "Visits", DrillThruType = "Visit", FactGroupName = "Visits", isDefault = 1 }));
            MetadataDrillThruDAL.InsertNewMDS(new DTO_MetadataDrillThruSet { Id = 1, Name = "Visits by site", DrillThruType = "Visit", FactGroupName = "Visits" });
            MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(Column(1, "Site", 10));
            DTO_MetadataDrillThruColumn hidden = MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(Column(1, "Key", -5));
            MetadataDrillThruDAL.InsertMetadataDrillThruSetColumn(Column(1, "Date", 15));

            Assert.Equal(new[] { "Key", "Site", "Date" }, MetadataDrillThruDAL.GetMetadataDrillThruColumns(1).Select(c => c.FieldName));
            Assert.Equal(new[] { 0 }, MetadataDrillThruDAL.GetAllMds(false).Select(s => s.Id));
            Assert.Equal(2, MetadataDrillThruDAL.GetAllMds(true).Count);

            DTO_MetadataDrillThruSet set = MetadataDrillThruDAL.GetMetadataDrillThruSet(1, true);
            set.Name = "Visits per site";
            Assert.Equal(1, MetadataDrillThruDAL.UpdateMetadataDrillThruSet(set));
            Assert.Equal("Visits per site", MetadataDrillThruDAL.GetMetadataDrillThruSet(1, true).Name);
            Assert.Null(MetadataDrillThruDAL.GetMetadataDrillThruSet(1, false));

            Assert.Equal(1, MetadataDrillThruDAL.UpdateDeletedOnForSingleMDSC(hidden.Id));
            Assert.Equal(new[] { "Site", "Date" }, MetadataDrillThruDAL.GetMetadataDrillThruColumns(1).Select(c => c.FieldName));
            Assert.Equal(1, MetadataDrillThruDAL.DeleteMetadataDrillThruSet(1));
            Assert.Equal(2, MetadataDrillThruDAL.UpdateDeletedOnForMDSC(1));
            Assert.Null(MetadataDrillThruDAL.GetMetadataDrillThruSet(1, true));
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM [MetaDataDrillThruSet] WHERE [Id] = 1").Single());
        }

        [Fact]
        public void TheDefaultColumnsOfAField_AreTheHiddenPrimaryKeysOfItsTable()
        {
            BaseDAL.Execute("INSERT INTO [MetaDataTable] ([TableName], [PrimaryKeyName], [AliasName]) VALUES ('fact_Visit', 'VisitId', 'v')");
            BaseDAL.Execute(@"INSERT INTO [MetaDataField] ([FieldKey], [ColumnName], [TableName]) VALUES (700, 'Site', 'fact_Visit'), (701, 'VisitId', 'fact_Visit')");
            BaseDAL.Execute(@"INSERT INTO [MetaDataPaletteConfiguration] ([FieldKey], [CategoryName], [FieldName], [DataType]) VALUES (700, 'Visits', 'Site', 'String'), (701, 'Visits', 'Visit', 'Number')");

            List<string> keys = MetaDataDAL.GetPrimaryKeysforTables(new List<int> { 700 });
            DTO_MetadataDrillThruColumn key = Assert.Single(MetadataDrillThruDAL.GetDefaultMDSCEntries(keys));

            Assert.Equal(701, key.MetaDataId);
            Assert.Equal("Visit", key.FieldName);
            Assert.True(key.hideInDrillThru);
        }

        [Fact]
        public void AnObjectViewerSetting_IsSavedOnce_AndReadById()
        {
            var ocv = new DTO_OCVSettings { Name = "Report", StoredProcedure = "ReportDetailsObjectFetcher", AllowedPrivileges = "{\"privilegeslist\":[\"VisualUnit_Create\"]}", IsSearchable = true };
            int id = OCVSettingsDAL.InsertOCV(ocv);

            Assert.Equal(id, OCVSettingsDAL.InsertOCV(ocv));
            Assert.Equal("ReportDetailsObjectFetcher", OCVSettingsDAL.GetOCVSettingFromId(id).StoredProcedure);
            Assert.Equal(id, OCVSettingsDAL.GetOCVSetting("Report"));
            Assert.Single(OCVSettingsDAL.GetAllOCVSettings(true));
        }

        [Fact]
        public void ABusinessParameter_IsAdded_ConvertedByItsType_AndDeleted()
        {
            UserDAL.Initialize();
            BusinessParameterDAL.Initialize();
            string guid = BusinessParameterDAL.AddBusinessParameter(new DTO_BusinessParameter { Name = "Goal", DataType = HLDataType.Percentage, BPValue = "92.6%" }, 1);

            DTO_BusinessParameter saved = Assert.Single(BusinessParameterDAL.GetBusinessParameterByGuid(guid));
            Assert.Equal("93", BusinessParameterDAL.ConvertBPValue(saved));
            Assert.Equal("-1", BusinessParameterDAL.ConvertBPValue(new DTO_BusinessParameter { DataType = HLDataType.Number, BPValue = "12", ValidUntil = DateTime.Today.AddDays(-1) }));
            Assert.Equal("North", BusinessParameterDAL.ConvertBPValue(new DTO_BusinessParameter { DataType = HLDataType.String, BPValue = " North " }));
            Assert.Equal(saved.Id, new BusinessParameterDAL().GetBusinessParameterById(saved.Id).Single().Id);

            Assert.Equal(1, BusinessParameterDAL.DeleteBusinessParameter(guid));
            Assert.Empty(BusinessParameterDAL.GetBusinessParameterByGuid(guid));
        }
    }
}
