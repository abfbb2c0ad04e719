using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.Utilities;
using Xunit;

namespace Foundations.Tests
{
    public class SchemaAndSettingsTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public void Dispose() => database.Dispose();

        [Fact]
        public void Schema_IsCreatedTwiceInARow_AndKeepsItsRows()
        {
            AppSettingDAL.Initialize();
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            BaseDAL.Execute("INSERT INTO [MetaDataTable] ([TableName], [PrimaryKeyName], [AliasName]) VALUES ('dim_Site', 'Id', 'SITE')");

            AppSettingDAL.Initialize();
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();

            Assert.True(SchemaInitHelper.check_table_exist("metadatapaletteconfiguration"));
            Assert.True(SchemaInitHelper.check_table_exist("vwMetaDataFilter"));
            Assert.True(SchemaInitHelper.check_column_exist("MetaDataField", "fk_DrillThruTypeId"));
            Assert.False(SchemaInitHelper.check_column_exist("MetaDataField", "NoSuchColumn"));
            Assert.True(SchemaInitDAL.check_row_exist("MetaDataTable", "TableName", "dim_Site"));
            Assert.Contains("PrimaryKeyName nvarchar\r\n", SchemaInitHelper.GetTableStructure("MetaDataTable"));
        }

        [Fact]
        public void AppSettingValue_GivesTheDefaultForAMissingSetting_AndWritesItOnlyWhenForced()
        {
            AppSettingDAL.Initialize();

            Assert.Equal("No", AppSettingDAL.AppSettingValue("EnableTimezone", "No"));
            Assert.False(SchemaInitDAL.check_row_exist("AppSettings", "Name", "EnableTimezone"));
            Assert.Equal("25", AppSettingDAL.AppSettingValue("BulkInsertionDequeueCountForActivity", "25", true));
            Assert.True(SchemaInitDAL.check_row_exist("AppSettings", "Name", "BulkInsertionDequeueCountForActivity"));

            AppSettingDAL.CheckAndUpdateAppSetting("BulkInsertionDequeueCountForActivity", "40");
            AppSettingDAL.Initialize();
            Assert.Equal("40", AppSettingDAL.AppSettingValue("bulkinsertiondequeuecountforactivity", "25", true));
        }
    }
}
