using Foundations.CommonPlatform.DataLayer;
using Foundations.CoreQuery;
using Nest;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Auto-test runs, node monitoring, the maintenance clean-up and Elasticsearch indexing (on its stand-in), on a fresh stand-in database.
    /// </summary>
    public class OperationsDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public OperationsDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            AppSettingDAL.Initialize();
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void AnAutoTestRun_IsInsertedWithItsReportMappings_UpdatedAndReadByNameAndId()
        {
            UserPreferencesDAL.Initialize();
            MetaDataDAL.Initialize("test", "test");
            AutoTestDAL.Initialize();
            int runId = AutoTestDAL.InsertRun(new DTO_RunDetail { RunName = "Nightly", fk_userId = 1, fk_statusId = 1 });
            int mapping = AutoTestDAL.InsertRunReportMapping(new DTO_RunReportMapping { fk_runId = runId, fk_reportId = 40, fk_runtypeId = 1, fk_statusId = 1, fk_userId = 1 });
            AutoTestDAL.UpdateRunReportMapping(new DTO_RunReportMapping { _key = mapping, fk_statusId = 3, errormessage = "timeout", fk_drillThruId = 7 });
            Assert.Equal(1, AutoTestDAL.UpdateRunDetail(runId, AutoTestStatus.Failed));

            DTO_RunDetail run = AutoTestDAL.GetRunDetailByName("Nightly");
            Assert.Equal((runId, (int)AutoTestStatus.Failed), (run._key, run.fk_statusId));
            Assert.NotEqual(default, AutoTestDAL.GetRunDetailById(runId).ts_end);
            DTO_RunReportMapping read = Assert.Single(AutoTestDAL.GetRunReportMappings(runId));
            Assert.Equal((40, 3, "timeout", 7), (read.fk_reportId, read.fk_statusId, read.errormessage, read.fk_drillThruId));
            Assert.Equal(runId, Assert.Single(AutoTestDAL.GetRuns(5))._key);
        }

        [Fact]
        public void AConfiguredNode_IsDiscoveredAtItsAddress_AndItsStatisticsRecorded_AnUnknownOneIsNot()
        {
            MasterNodeMonitorDAL.initialize(true);
            string guid = Guid.NewGuid().ToString();
            BaseDAL.Execute("INSERT INTO [Nodes] ([NodeGUID], [NodeName]) VALUES (@guid, 'web-2')", new Dictionary<string, object> { { "guid", guid } });

            DTO_NodeDetails node = Assert.Single(MasterNodeMonitorDAL.DiscoverNode(Guid.Parse(guid), "10.1.2.3"));
            Assert.Equal(("web-2", "10.1.2.3"), (node.NodeName, node.IPAddress));
            Assert.Empty(MasterNodeMonitorDAL.DiscoverNode(Guid.NewGuid(), "10.1.2.4"));
            Assert.True(MasterNodeMonitorDAL.AddNodeResourceStatistic(new DTO_NodeStatistics { NodeGUID = guid, StatisticName = "cpu", StatisticValue = 41.5 }));
            Assert.Equal(41.5, BaseDAL.Query<double>("SELECT [StatisticValue] FROM [NodeResourceStatistics]").Single());
        }

        [Fact]
        public void TheMaintenanceCleanUp_DeletesOnlyRowsPastTheirAge()
        {
            AuditDAL.Initialize();
            SchemaInitDAL.CreateHLTableCleanup();
            foreach (int daysOld in new[] { 200, 10 })
                BaseDAL.Execute("INSERT INTO [Activity] ([UserId], [ActivityType], [AuditedOn]) VALUES (1, 1, @on)", new Dictionary<string, object> { { "on", DateTime.Now.AddDays(-daysOld) } });

            Assert.Equal(1, SchemaInitDAL.ExecuteAllTableCleanup());
            Assert.True(BaseDAL.Query<DateTime>("SELECT [AuditedOn] FROM [Activity]").Single() > DateTime.Now.AddDays(-11));
        }

        [Fact]
        public async Task Documents_AreBulkIndexed_FoundAgain_AndBulkDeleted_InTheElasticsearchStandIn()
        {
            string url = ElasticsearchStandIn.ElasticServer.Start(Path.Combine(Path.GetTempPath(), "es-" + Guid.NewGuid().ToString("N")));
            AppSettingDAL.CheckAndUpdateAppSetting("elasticConfig", "{\"url\": \"" + url + "\", \"username\": \"elastic\", \"password\": \"x\", \"enabled\": \"true\"}");
            ElasticSearchDAL.Initialize();

            Assert.False(await ElasticSearchDAL.IndexExistsAsync("guide_1"));
            Assert.True(await ElasticSearchDAL.CreateElasticIndexIfNotExistsAsync("guide_1"));
            var documents = new List<Dictionary<string, string>>
            {
                new Dictionary<string, string> { { "en", "Drilldown in Reports" }, { "Id", "1" }, { "version", "1" } },
                new Dictionary<string, string> { { "en", "Keyboard Shortcuts" }, { "Id", "2" }, { "version", "1" } }
            };
            Assert.True(await ElasticSearchDAL.BulkIndexDocumentsAsync("guide_1", documents, d => d["Id"] + "|" + d["version"]));

            var client = new ElasticClient(new ConnectionSettings(new Uri(url)).DefaultIndex("guide_1"));
            Assert.Equal("Keyboard Shortcuts", client.Get<Dictionary<string, object>>("2|1").Source["en"].ToString());
            Assert.Single(client.Search<object>(s => s.Query(q => q.MatchPhrase(m => m.Field("en").Query("drilldown")))).Hits);

            Assert.True(await ElasticSearchDAL.BulkDeleteDocumentsAsync("guide_1", new List<string> { "1|1" }));
            Assert.False(client.Get<object>("1|1").Found);
            Assert.True(client.Get<object>("2|1").Found);
        }
    }
}
