using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    public class MetaDataDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public MetaDataDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            BaseDAL.Execute("CREATE TABLE [dim_Site] ([Id] INT PRIMARY KEY, [Name] NVARCHAR(64), [Available] BIT)");
            BaseDAL.Execute("INSERT INTO [dim_Site] VALUES (1, 'South Clinic', 1), (2, 'North Clinic', 1), (3, 'Closed Clinic', 0)");
            BaseDAL.Execute("INSERT INTO [MetaDataTable] ([TableName], [PrimaryKeyName], [AliasName]) VALUES ('dim_Site', 'Id', 'SITE')");
            BaseDAL.Execute(@"INSERT INTO [MetaDataField] ([FieldKey], [ColumnName], [TableName], [DimensionTableJoinKey], [DeletedOn])
                              VALUES (501, 'Name', 'dim_Site', 'Id', NULL), (502, 'Name', 'dim_Site', 'Id', GETDATE())");
            BaseDAL.Execute(@"INSERT INTO [MetaDataPaletteConfiguration] ([FieldKey], [CategoryName], [FieldName], [DataType])
                              VALUES (501, 'Location', 'Site', 'HLString'), (502, 'Location', 'Old Site', 'HLString')");
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void GetMetaDataValueList_ReadsTheAvailableValuesOfAField_FilteredByTheWordsGiven()
        {
            List<DTO_MetaDataValue> all = MetaDataDAL.GetMetaDataValueList(501, HLMetaDataValueType.BOTH, "", "");
            List<DTO_MetaDataValue> north = MetaDataDAL.GetMetaDataValueList(501, HLMetaDataValueType.BOTH, "north", "");

            Assert.Equal(new[] { "North Clinic", "South Clinic" }, all.Select(v => v.DisplayText));
            Assert.Equal(new[] { 2, 1 }, all.Select(v => v.KeyValue));
            Assert.All(all, v => Assert.Equal(501, v.MetaDataId));
            Assert.Equal("North Clinic", Assert.Single(north).DisplayText);
        }

        [Fact]
        public void CreateMetadataField_WritesTheFieldAndReadsItBackWithItsFlags()
        {
            DTO_MetaDataField created = MetaDataDAL.create_metadataField(new DTO_MetaDataField
            {
                FieldKey = 601, ColumnName = "Name", TableName = "dim_Site", AliasName = null, DrillThruDefault = true, FactFilter = " Available = 1 "
            });

            Assert.Equal(601, created.FieldKey);
            Assert.Null(created.AliasName);
            Assert.True(created.DrillThruDefault);
            Assert.Null(created.Get_FilterfromFact);
            Assert.Equal("Available = 1", created.FactFilter);
            Assert.Equal(created.FieldId, MetaDataDAL.GetMetaDataField(created.FieldId).FieldId);
        }

        [Fact]
        public void GetMetaDataValueList_LeavesOutAFieldThatIsDeleted()
        {
            Assert.Empty(MetaDataDAL.GetMetaDataValueList(502, HLMetaDataValueType.BOTH, "", ""));
        }
    }
}
