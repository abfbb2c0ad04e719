using System.Data;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;
using Xunit;

namespace Foundations.Tests
{
    public class BaseDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public BaseDALTests()
        {
            BaseDAL.Execute("CREATE TABLE [Widget] ([Id] INT IDENTITY(1,1) PRIMARY KEY, [Name] NVARCHAR(MAX) NOT NULL, [Size] INT NULL, [Created] DATETIME NULL)");
        }

        public void Dispose() => database.Dispose();

        public class Widget
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int? Size { get; set; }
            public DateTime? Created { get; set; }
        }

        [Fact]
        public void ExecuteAndReturnIdentity_GivesEachNewRowsId_AndQueryReadsThemBack()
        {
            int first = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO [Widget] ([Name], [Size], [Created]) VALUES (@name, @size, GETDATE())",
                new Dictionary<string, object> { { "name", "bolt" }, { "size", 3 } });
            int second = BaseDAL.ExecuteAndReturnIdentity("INSERT INTO [Widget] ([Name]) VALUES (@name)", new Dictionary<string, object> { { "name", "nut" } });

            Assert.Equal(first + 1, second);
            List<Widget> widgets = BaseDAL.Query<Widget>("SELECT * FROM [Widget] WITH (NOLOCK) WHERE [Size] IS NULL OR [Size] > @min ORDER BY [Id]", new Dictionary<string, object> { { "min", 1 } });
            Assert.Equal(new[] { "bolt", "nut" }, widgets.Select(w => w.Name));
            Assert.Equal(3, widgets[0].Size);
            Assert.Null(widgets[1].Size);
            Assert.Equal(DateTime.Today, widgets[0].Created.Value.Date);
            Assert.Equal(2, BaseDAL.Query<int>("SELECT COUNT(*) FROM [Widget]").Single());
        }

        [Fact]
        public void Execute_CountsTheRowsItChanges_AndQueryGivesThemAsADataSet()
        {
            BaseDAL.Execute("INSERT INTO [Widget] ([Name], [Size]) VALUES ('a', 1), ('b', 2), ('c', 3)");

            Assert.Equal(2, BaseDAL.Execute("UPDATE [Widget] SET [Size] = [Size] * 10 WHERE [Size] < @limit", new Dictionary<string, object> { { "limit", 3 } }));
            DataSet dataSet = BaseDAL.Query("SELECT [Name], [Size] FROM [Widget] ORDER BY [Name]; SELECT COUNT(*) AS [Total] FROM [Widget]");
            Assert.Equal(2, dataSet.Tables.Count);
            Assert.Equal(new[] { 10, 20, 3 }, dataSet.Tables[0].Rows.Cast<DataRow>().Select(r => Helper.ConvertToInt32(r["Size"])));
            Assert.Equal(3, Helper.ConvertToInt32(dataSet.Tables[1].Rows[0]["Total"]));
        }

        [Fact]
        public void RawQuery_GivesEachResultSetAsItemsOfRows()
        {
            BaseDAL.Execute("INSERT INTO [Widget] ([Name]) VALUES ('a'), ('b')");

            StoredProcResults results = BaseDAL.rawQuery("SELECT [Name], [Size] FROM [Widget] WHERE [Name] = @name; SELECT COUNT(*) AS [Total] FROM [Widget]",
                new Dictionary<string, object> { { "name", "b" } });

            Assert.Equal("b", results["item0"].Single()["Name"]);
            Assert.Null(results["item0"].Single()["Size"]);
            Assert.Equal(2L, results["item1"].Single()["Total"]);
        }

        [Fact]
        public void BadSql_RaisesFoundationsException_WithTheSqlInItsDetail()
        {
            string sql = "SELECT [Nope] FROM [NoSuchTable]";

            FoundationsException query = Assert.Throws<FoundationsException>(() => BaseDAL.Query<int>(sql));
            FoundationsException execute = Assert.Throws<FoundationsException>(() => BaseDAL.Execute(sql));

            Assert.Contains(sql, (string)query.Data["hints"]);
            Assert.Contains(sql, (string)execute.Data["hints"]);
            Assert.Equal(System.Net.HttpStatusCode.InternalServerError, query.Data["HttpStatusCode"]);
        }
    }
}
