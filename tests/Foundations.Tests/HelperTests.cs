using System.Data;
using ValtaTo.Utilities;
using Xunit;

namespace Foundations.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Conversions_GiveTheirDefaultForNullDbNullEmptyAndMalformedValues()
        {
            foreach (object missing in new object[] { null, DBNull.Value, "", "not a value" })
            {
                Assert.Equal(0, Helper.ConvertToInt32(missing));
                Assert.Equal(0d, Helper.ConvertToDouble(missing));
                Assert.False(Helper.ConvertToBool(missing));
                Assert.Equal(Guid.Empty, Helper.ConvertToGuid(missing));
                Assert.Equal(DateTime.MinValue, Helper.ConvertToDateTime(missing));
                Assert.Null(Helper.ConvertToDateTime_AllowNull(missing));
            }
            Assert.Equal(string.Empty, Helper.ConvertToString(DBNull.Value));
            Assert.True(Helper.IsNullOrEmpty(DBNull.Value));
            Assert.False(Helper.IsNullOrEmpty(" "));
        }

        [Fact]
        public void Conversions_ReadWellFormedValues()
        {
            Assert.Equal(-1, Helper.ConvertToInt32("-1"));
            Assert.Equal(42, Helper.ConvertToInt32(42L));
            Assert.Equal(1, Helper.ConvertToInt32(true));
            Assert.Equal(2.5, Helper.ConvertToDouble("2.5"));
            Assert.True(Helper.ConvertToBool("Yes"));
            Assert.True(Helper.ConvertToBool(1));
            Assert.False(Helper.ConvertToBool("No"));
            Guid guid = Guid.NewGuid();
            Assert.Equal(guid, Helper.ConvertToGuid(guid.ToString()));
            Assert.Equal(new DateTime(2026, 12, 10), Helper.ConvertToDateTime("2026-12-10"));
        }

        [Fact]
        public void EnumParse_ReadsAKnownNameOrNumberAndGivesTheDefaultForAnUnknownOne()
        {
            Assert.Equal(Helper.HLDataType.Integer, Helper.EnumParse<Helper.HLDataType>("integer"));
            Assert.Equal(Helper.HLAggregateFunction.SUM, Helper.EnumParse<Helper.HLAggregateFunction>("SUM", false));
            Assert.Equal(Helper.BusinessParameterScope.User, Helper.EnumParse<Helper.BusinessParameterScope>((int)Helper.BusinessParameterScope.User));
            Assert.Equal(default(Helper.HLDataType), Helper.EnumParse<Helper.HLDataType>("NoSuchType"));
            Assert.Equal(default(Helper.HLAggregateFunction), Helper.EnumParse<Helper.HLAggregateFunction>("sUm", false));
        }

        [Fact]
        public void GetDataRowFieldValue_GivesTheColumnsTextOrEmptyWhenTheRowLacksIt()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Missing");
            table.Rows.Add("Foundations", DBNull.Value);

            Assert.Equal("Foundations", Helper.GetDataRowFieldValue(table.Rows[0], "Name"));
            Assert.Equal(string.Empty, Helper.GetDataRowFieldValue(table.Rows[0], "Missing"));
            Assert.Equal(string.Empty, Helper.GetDataRowFieldValue(table.Rows[0], "NoSuchColumn"));
        }

        [Fact]
        public void GetNodeConfigurationAppSetting_ReadsTheFoundationsAppSettingsSection()
        {
            Assert.Equal("development", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.ApplicationStatus));
            Assert.Equal(string.Empty, Helper.GetNodeConfigurationAppSetting("NoSuchSetting"));
        }
    }
}
