using System.IO.Compression;
using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The report jobs over HTTP (jobs.md J12–J23), over the visits of ReportData.
    /// </summary>
    [Collection("Site")]
    public class ReportJobTests
    {
        private readonly Site site;

        public ReportJobTests(Site site) => this.site = site;

        [Fact]
        public async Task J12_AReportTheUserMarksForMail_IsSentInTheirSummaryMail()
        {
            (int visualUnitId, _, _) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            Foundations.CommonPlatform.DataLayer.AppSettingDAL.CheckAndUpdateAppSetting("SendNonSummaryEmailNotification", "No");
            await site.Call(HttpMethod.Put, "/API/v3/Account/me/notifications", new { emailSummaryReport = true }, admin);
            await site.Call(HttpMethod.Put, "/API/v3/visualunit/ToggleEmail", Site.Form(("VisualUnitId", visualUnitId.ToString()), ("Toggle", "D")), admin);
            foreach (string earlier in Directory.GetFiles(site.MailFolder))
                File.Delete(earlier);
            await site.Call(HttpMethod.Post, "/API/v3/Workspace/SendReport", token: admin);
            string mail = site.MailTo(ValtaTo.BusinessLayer.UserBL.BootstrapUserEmail);
            Assert.Contains("Minutes by site", mail);
            Assert.Contains("Sum Minutes", mail);
        }

        [Fact]
        public async Task J13_RunningAReport_GivesItsTableOfTheSumPerSite()
        {
            (int visualUnitId, int workspaceId, _) = await ReportData.Make(site);
            JObject run = await site.Call(HttpMethod.Post, "/API/v3/visualunit/executeTable",
                Site.Form(("visualUnitId", visualUnitId.ToString()), ("dashBoardId", workspaceId.ToString())), await site.AdminToken());
            Assert.Equal(2, (int)run["data"]["totalRows"]);
            Assert.Contains("<tr><td>North</td><td class='vu-measure'>30</td></tr><tr><td>South</td><td class='vu-measure'>5</td></tr>", (string)run["data"]["dataDisplayAsHtml"]);
        }
    
        [Fact]
        public async Task J13_TheReportsBarLineAndPieCharts_GiveTheSumPerSite_AndItsActionsAnswer()
        {
            (int visualUnitId, int workspaceId, _) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            async Task<JToken> Chart(VisualUnitViewerType type) => (await site.Call(HttpMethod.Post, "/API/v3/visualunit/executeChart", Site.Form(("visualUnitId", visualUnitId.ToString()),
                ("dashBoardId", workspaceId.ToString()), ("viewerType", ((int)type).ToString()), ("viewerTypeChanged", "true"), ("tempVisualUnitId", "-1")), admin))["data"]["chartData"];
            foreach (VisualUnitViewerType type in new[] { VisualUnitViewerType.Bar, VisualUnitViewerType.Line })
            {
                JToken chart = await Chart(type);
                Assert.Equal(new[] { "North 30", "South 5" }, chart["xAxis"]["category"].Zip(chart["dataSeries"].Single()["data"], (site, sum) => site + " " + sum).Order());
            }
            Assert.Equal(new[] { "North 30", "South 5" }, (await Chart(VisualUnitViewerType.Pie))["dataSeries"].Select(slice => slice["name"] + " " + slice["data"].Single()).Order());
            // the user's viewer type goes back to the table
            await Chart(VisualUnitViewerType.Table);
            JObject actions = await site.Call(HttpMethod.Post, "/API/v3/visualunit/actions", Site.Form(("visualUnitId", visualUnitId.ToString()), ("dashBoardId", workspaceId.ToString())), admin);
            Assert.NotEmpty((string)actions["data"]["actionsDisplayAsHtml"]);
        }

        [Fact]
        public async Task J14_ANewReport_IsMadeInTheWorkspaceFromTheDefaultMeasures_FoundBySearch_AndDeleted()
        {
            (_, int workspaceId, string workspaceGuid) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            JObject aggregates = await site.Call(HttpMethod.Post, "/API/v3/visualunit/GetAggregateList", new { hlDataType = (int)ValtaTo.Utilities.Helper.HLDataType.Number }, admin);
            Assert.Equal("Sum", (string)aggregates["data"]["AggregateList"].Single(aggregate => (bool)aggregate["Default"])["AggregateFunction"]);

            JObject created = await site.Call(HttpMethod.Post, "/API/v3/visualunit/Create", Site.Form(("VisualUnitId", "-1"), ("WorkspaceId", workspaceId.ToString())), admin);
            int newId = (int)created["data"]["newVisualUnitId"];
            Assert.StartsWith("New report", (string)created["data"]["newVisualUnitName"]);
            Assert.Equal(700, (int)created["data"]["newVU"]["MeasureList"].Single()["MetaDataId"]);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + workspaceGuid, token: admin))["data"]["VisualUnits"], unit => (int)unit["VisualUnitId"] == newId);
            Assert.Contains((await site.Call(HttpMethod.Post, "/API/v3/visualunit/search", Site.Form(("searchCriteria", "searchString"), ("searchValue", "by site")), admin))["data"],
                unit => (string)unit["name"] == "Minutes by site");
            // a search field's values that hold a word, nearest first and case-blind; an unavailable value left out
            BaseDAL.Execute("CREATE TABLE [dim_Area] ([Id] INT PRIMARY KEY, [Area] NVARCHAR(32), [Available] BIT)");
            BaseDAL.Execute("INSERT INTO [dim_Area] VALUES (1, 'Alpha', 1), (2, 'Beta', 1), (3, 'Gamma', 1), (4, 'Delta', 0)");
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataTable", new { TableName = "dim_Area", PrimaryKeyName = "Id", AliasName = "da", TableType = "Dimension" }, admin);
            int areaKey = (int)(await site.Call(HttpMethod.Post, "/API/v3/MetaDataPaletteConfiguration", Site.Form(("CategoryName", "Visits"), ("FieldName", "Area"), ("DataType", "SEARCH"),
                ("DisplayInPalette", "true"), ("Available", "true"), ("Filterable", "true")), admin))["data"]["FieldKey"];
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataField", new { FieldKey = areaKey, ColumnName = "Area", TableName = "dim_Area", AliasName = "da",
                FactTableName = "fact_Visit", FactTableJoinKey = "SiteId", FactGroupName = "Visits", DimensionTableJoinKey = "Id" }, admin);
            async Task<IEnumerable<string>> Areas(string text) => (await site.Call(HttpMethod.Post, "/API/v3/MetaDataField/GetFilterSearchListMetaDataValue",
                new { metaDataId = areaKey, filterValueText = text, filterValues = new string[0] }, admin))["data"]["filterValueList"].Select(value => (string)value["DisplayText"]);
            Assert.Equal(new[] { "Gamma" }, await Areas("mm"));
            Assert.Equal(new[] { "Alpha", "Gamma", "Beta" }, await Areas("a"));
            // saved as a single value, it gives the minutes of all sites; a preview of it answers with its temporary report
            object single = new { id = newId, name = "All minutes", viewerType = (int)VisualUnitViewerType.SingleValueMetric, privacyLock = 0, allowDrillThru = "Y", DashBoardId = workspaceId,
                tempVuId = -1, vuDeId = -1, measures = new[] { new { id = 700, aggregateFunction = "Sum" } }, filterable = new object[0], dimensionRow = new object[0], dimensionCol = new object[0] };
            await site.Call(HttpMethod.Put, "/API/v3/visualunit/EditSaveVU", single, admin);
            JObject value = await site.Call(HttpMethod.Post, "/API/v3/visualunit/execute", Site.Form(("VisualUnitId", newId.ToString()), ("WorkspaceId", workspaceId.ToString()),
                ("ViewerType", ((int)VisualUnitViewerType.SingleValueMetric).ToString())), admin);
            Assert.Equal(35, (int)JArray.Parse((string)value["data"]["reportData"]).Single()["MeasureValue"]);
            Assert.True((int)(await site.Call(HttpMethod.Post, "/API/v3/visualunit/Preview", single, admin))["data"]["TempVisualUnitId"] > 0);
            // the measure sets to edit it with
            BaseDAL.Execute("INSERT INTO [MetaDataMeasureSet] ([Name], [Guid]) VALUES ('Visit measures', NEWID())");
            int setKey = BaseDAL.Query<int>("SELECT MAX([MeasureSetKey]) FROM [MetaDataMeasureSet]").Single();
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/visualunit/GetMeasureSetsForVUEdit", token: admin))["data"], set => (int)set["MeasureSetList"].Single()["Id"] == setKey);

            Assert.True((bool)(await site.Call(HttpMethod.Delete, "/API/v3/visualunit/DeleteVisualUnit", Site.Form(("VisualUnitId", newId.ToString()), ("DashBoardId", workspaceId.ToString())), admin))["data"]["Value"]);
            Assert.DoesNotContain((await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + workspaceGuid, token: admin))["data"]["VisualUnits"], unit => (int)unit["VisualUnitId"] == newId);
        }
    
        [Fact]
        public async Task J15_AUsersTargetOnAMeasure_IsSavedOnlyOfAnInputType_ReadWithTheReport_AndDeleted()
        {
            (int visualUnitId, int workspaceId, string workspaceGuid) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            (string, string)[] target(int type) => new[] { ("visualUnitId", visualUnitId.ToString()), ("dashBoardId", workspaceId.ToString()), ("metaDataId", "700"),
                ("aggregateFunction", "Sum"), ("targetType", type.ToString()), ("targetValue", "25"), ("DataType", ((int)ValtaTo.Utilities.Helper.HLDataType.Number).ToString()) };
            JObject refused = await site.Call(HttpMethod.Post, "/API/v3/visualunit/Target", Site.Form(target((int)ValtaTo.Utilities.Helper.TargetType.Above)), admin);
            Assert.Contains(refused["data"]["MessageResults"], result => (string)result["Message"] == "Target type is incorrect.");

            await site.Call(HttpMethod.Post, "/API/v3/visualunit/Target", Site.Form(target((int)ValtaTo.Utilities.Helper.TargetType.Input)), admin);
            JToken measure() => site.Call(HttpMethod.Get, "/API/v3/visualunit/" + workspaceGuid + "/" + visualUnitId, token: admin).Result["data"]["MeasureList"][0];
            Assert.Equal(25, (double)measure()["UserTarget"]["TargetValue"]);
            await site.Call(HttpMethod.Delete, "/API/v3/visualunit/" + visualUnitId + "/DeleteTarget",
                Site.Form(("visualUnitId", visualUnitId.ToString()), ("dashBoardId", workspaceId.ToString()), ("metaDataId", "700"), ("userTargetId", (string)measure()["UserTargetId"])), admin);
            Assert.Equal(0, (int)measure()["UserTarget"]["Id"]);
        }

        [Fact]
        public async Task J17_ADrillThroughOnNorth_ListsItsTwoVisits_ItsCsvHoldsThem_AndTheReportExportsToAWorkbook()
        {
            (int visualUnitId, int workspaceId, _) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataDrillThruType", new { DrillThruType = "Visit" }, admin);
            BaseDAL.Execute("UPDATE [MetaDataField] SET [DrillThruType] = 'Visit', [DrillThruDefault] = 'Y' WHERE [FieldKey] = 700");
            await site.Call(HttpMethod.Post, "/API/v3/MetadataDrillThru", Site.Form(("Name", "Visits"), ("FactGroupName", "Visits"), ("DrillThruType", "Visit"), ("FromTableQuery", "fact_Visit"),
                ("isDefault", "1"), ("Visible", "true"), ("drillThruSetColumns[0].MetaDataId", "701"), ("drillThruSetColumns[0].FieldName", "Site"), ("drillThruSetColumns[0].DisplayOrder", "1"),
                ("drillThruSetColumns[1].MetaDataId", "700"), ("drillThruSetColumns[1].FieldName", "Minutes"), ("drillThruSetColumns[1].DisplayOrder", "2")), admin);
            lock (BaseDAL.Caches)
                BaseDAL.Caches.Clear();

            object north = new { meId = 700, vuId = visualUnitId, dimDPs = new[] { new { mdId = 701, mdBId = 0, val = "North", drill = 1 } } };
            JObject drilled = await site.Call(HttpMethod.Post, "/API/v3/Drillthru", new { vuId = visualUnitId, drillThruSetId = -1, dashBoardId = workspaceId, drillThruDP = north, pageSize = 10, pageNumber = 1 }, admin);
            Assert.Equal(new[] { "North 10", "North 20" }, ((JObject)drilled["data"]["drillThroughDataAsJSON"]).Properties().Select(row => row.Value["Site"] + " " + row.Value["Minutes"]).Order());
            JObject exported = await site.Call(HttpMethod.Post, "/API/v3/Drillthru/export", new { vuId = visualUnitId, vuTempId = -1, drillThruSetId = -1, dashBoardId = workspaceId, drillThruDP = north, pageSize = 10, pageNumber = 1 }, admin);
            Assert.EndsWith("\"Site\",\"Minutes\"\r\n\"North\",\"10\"\r\n\"North\",\"20\"\r\n", await Download("/API/v3/Drillthru/DownloadCSV?vuId=" + visualUnitId + "&fileGuid=" + exported["data"]["fileGuid"], admin));
            // the row-by-row navigator stays on its data point
            object south = new { meId = 700, vuId = visualUnitId, dimDPs = new[] { new { mdId = 701, mdBId = 0, val = "South", drill = 1 } } };
            JObject next = await site.Call(HttpMethod.Post, "/API/v3/Drillthru/-1/" + visualUnitId, new { vuId = visualUnitId, drillThruSetId = -1, dashBoardId = workspaceId, drillThruDP = south, pageSize = 1, pageNumber = 1 }, admin);
            Assert.Equal("South 5", ((JObject)next["data"]["drillThroughDataAsJSON"]).Properties().Select(row => row.Value["Site"] + " " + row.Value["Minutes"]).Single());

            JObject workbook = await site.Call(HttpMethod.Post, "/API/v3/Drillthru/ExportXlsx", new { visualUnitId, dashBoardId = workspaceId }, admin);
            using ZipArchive xlsx = new ZipArchive(await (await site.Send(HttpMethod.Get, "/API/v3/Drillthru/Report/" + workbook["data"]["Guid"] + "?fileName=minutes", token: admin)).Content.ReadAsStreamAsync());
            string strings = new StreamReader(xlsx.GetEntry("xl/sharedStrings.xml").Open()).ReadToEnd();
            Assert.True(strings.Contains("North") && strings.Contains("South"), strings);
        }

        [Fact]
        public async Task J19_APdfOfAReport_IsRenderedWithItsTitle_AndServedByItsId()
        {
            string admin = await site.AdminToken();
            JObject created = await site.Call(HttpMethod.Post, "/API/v3/pdf/create", new { FileName = "Minutes by site.pdf", ReportUrl = "http://127.0.0.1/ux/index.html#workspace/reports" }, admin);
            string pdf = await Download("/API/v3/pdf/file/" + created["data"]["objId"], admin);
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains("/Title (Minutes by site)", pdf);
        }

        private async Task<string> Download(string path, string token) => await (await site.Send(HttpMethod.Get, path, token: token)).Content.ReadAsStringAsync();

        [Fact]
        public async Task J16_ASnapshotOfAChart_IsFoundInTheFeedByItsNote_AndItsImageIsServed()
        {
            (int visualUnitId, _, _) = await ReportData.Make(site);
            string admin = await site.AdminToken();
            string chart = "<svg xmlns='http://www.w3.org/2000/svg' width='20' height='10'><rect width='20' height='10' fill='#1F75CC'/></svg>";
            JObject taken = await site.Call(HttpMethod.Post, "/API/v3/Snapshot/TakeSnapshot", new { visualUnitId, note = "Monday's minutes", chartSvg = chart, chartType = "image/png" }, admin);
            string guid = (string)taken["data"]["snapshotGuid"];
            JObject feed = await site.Call(HttpMethod.Post, "/API/v3/Snapshot/SearchSnapshotsFeed", Site.Form(("searchText", "Monday")), admin);
            Assert.Contains(feed["data"]["snapshotsForFeed"], snapshot => (string)snapshot["Guid"] == guid);

            byte[] png = await (await site.Send(HttpMethod.Get, "/API/v3/Snapshot/GetSnapshotImage?visualUnitId=" + visualUnitId + "&snapshotGuid=" + guid + "&userId=1", token: admin))
                .Content.ReadAsByteArrayAsync();
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        }
    }
}
