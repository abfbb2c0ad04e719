using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The metadata administration and operations jobs over HTTP (jobs.md J20–J25, J30, J32–J42, J50).
    /// </summary>
    [Collection("Site")]
    public class OperationsJobTests
    {
        private readonly Site site;

        public OperationsJobTests(Site site) => this.site = site;

        [Fact]
        public async Task J20_TheDrillThroughSets_AreListed_AndFoundByName()
        {
            string admin = await site.AdminToken();
            JObject sets = await site.Call(HttpMethod.Get, "/API/v3/MetadataDrillThru", token: admin);
            Assert.Contains(sets["data"], set => (string)set["Name"] == "BrowserDetails" && (string)set["FromTableQuery"] == "UserBrowserDetails");
            JObject found = await site.Call(HttpMethod.Get, "/API/v3/MetadataDrillThru/Search?MdsName=Browser", token: admin);
            Assert.Equal("BrowserDetails", (string)found["data"]["mdsTable"].Single()["Name"]);
            Assert.True((int)(await site.Call(HttpMethod.Get, "/API/v3/MetadataDrillThru/DrillthruManager/VU", token: admin))["data"]["vuId"] > 0);
        }

        [Fact]
        public async Task J21_AMetadataTable_IsListed_AndReadByName()
        {
            await ReportData.Make(site);
            string admin = await site.AdminToken();
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/MetaDataTable", token: admin))["data"], table => (string)table["TableName"] == "fact_Visit");
            Assert.Equal(System.Net.HttpStatusCode.OK, (await site.Send(HttpMethod.Options, "/API/v3/MetaDataTable")).StatusCode);
            JObject visits = await site.Call(HttpMethod.Get, "/API/v3/MetaDataTable/fact_Visit", token: admin);
            Assert.Equal(("VisitId", "fv", "Fact"), ((string)visits["data"]["PrimaryKeyName"], (string)visits["data"]["AliasName"], (string)visits["data"]["TableType"]));
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataTableRelation", new { TableName = "fact_Visit", RelatedTableName = "dim_Site", FK_Name = "SiteId" }, admin);
            JToken relation = (await site.Call(HttpMethod.Get, "/API/v3/MetaDataTable/fact_Visit", token: admin))["data"]["MetaDataTableRelation"].Single();
            Assert.Equal(("dim_Site", "SiteId"), ((string)relation["RelatedTableName"], (string)relation["FK_Name"]));
            // the database's own tables, their columns and keys, as the catalog gives them
            Assert.Contains("fact_Visit", (await site.Call(HttpMethod.Get, "/API/v3/MetaDatas/default/Tables", token: admin))["data"]["Value"].Values<string>());
            Assert.Equal(new[] { "VisitId", "SiteId", "Minutes" }, (await site.Call(HttpMethod.Get, "/API/v3/MetaDatas/default/Tables/fact_Visit", token: admin))["data"]["Value"].Values<string>());
            Assert.Equal(new[] { "VisitId", "SiteId", "Minutes" }, (await site.Call(HttpMethod.Get, "/API/v3/MetaDatas/Tables/fact_Visit/all", token: admin))["data"]["Value"].Values<string>());
            Assert.Equal("VisitId", (string)(await site.Call(HttpMethod.Get, "/API/v3/MetaDatas/PrimaryKey/fact_Visit", token: admin))["data"]["Value"]);
        }

        [Fact]
        public async Task J22_AMetadataField_IsListed_AndItsPaletteConfigurationRead()
        {
            await ReportData.Make(site);
            string admin = await site.AdminToken();
            JObject fields = await site.Call(HttpMethod.Post, "/API/v3/MetaDataField/all", new { }, admin);
            int fieldId = (int)fields["data"].Single(field => (int)field["FieldKey"] == 700)["FieldId"];
            Assert.Equal("Minutes", (string)(await site.Call(HttpMethod.Get, "/API/v3/MetaDataField/" + fieldId, token: admin))["data"]["ColumnName"]);
            JObject palette = await site.Call(HttpMethod.Get, "/API/v3/MetaDataPaletteConfiguration/700", token: admin);
            Assert.Equal(("Visits", "Minutes"), ((string)palette["data"]["CategoryName"], (string)palette["data"]["FieldName"]));
        }

        [Fact]
        public async Task J22_AFieldAddedByJson_ReadsBackWithItsFactGroup_IsInTheDrillThroughTool_AndItsFilterListHoldsTheTextConditions()
        {
            await ReportData.Make(site);
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataFactGroup", new { FactGroupName = "Visits" }, admin);
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataDrillThruType", new { DrillThruType = "Site visit" }, admin);
            JObject palette = await site.Call(HttpMethod.Post, "/API/v3/MetaDataPaletteConfiguration", Site.Form(("CategoryName", "Visits"), ("FieldName", "Site name"), ("DataType", "Text"),
                ("DisplayInPalette", "true"), ("Available", "true"), ("Filterable", "true"), ("Measurable", "true")), admin);
            int fieldKey = (int)palette["data"]["FieldKey"];
            JObject field = await site.Call(HttpMethod.Post, "/API/v3/MetaDataField", new { FieldKey = fieldKey, ColumnName = "Name", TableName = "dim_Site", AliasName = "dsn", FactTableName = "fact_Visit",
                FactTableJoinKey = "SiteId", FactGroupName = "Visits", DrillThruType = "Site visit", DimensionTableJoinKey = "Id" }, admin);
            Assert.Equal("Visits", (string)(await site.Call(HttpMethod.Get, "/API/v3/MetaDataField/" + field["data"]["FieldId"], token: admin))["data"]["FactGroupName"]);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/MetadataDrillThruTool/metadatas", token: admin))["data"], metaData => (int)metaData["FieldKey"] == fieldKey);
            JObject filters = await site.Call(HttpMethod.Post, "/API/v3/MetaDataField/GetFilterSearchListMetaDataValue", new { metaDataId = fieldKey, filterValueText = "", filterValues = new string[0] }, admin);
            Assert.Contains(filters["data"]["filterValueList"], filter => (string)filter["DisplayText"] == "contain [HLTEXT]");
            JObject values = await site.Call(HttpMethod.Post, "/API/v3/ManageUsers/User/AttributesValues", Site.Form(("listid", fieldKey.ToString()), ("filtertext", "contain")), admin);
            Assert.Equal(new[] { "contain [HLTEXT]", "not contain [HLTEXT]" }, values["data"]["userAttributesValueList"]["ValueList"].Select(value => (string)value["DisplayText"]).Order());
            // a date field's bins
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute(@"INSERT INTO [MetaDataPaletteConfiguration] ([FieldKey], [CategoryName], [FieldName], [DataType]) VALUES (730, 'Visits', 'Visit date', 'HLDate');
                INSERT INTO [MetaDataBin] ([Name], [SqlColumnText], [BinType], [SortOrder]) VALUES ('By month', 'ColumnName (month)', 'Date', 'Ascending');
                INSERT INTO [MetaDataBinMap] ([MetaDataId], [MetaDataBinId]) SELECT 730, MAX([Id]) FROM [MetaDataBin]");
            Assert.Contains((await site.Call(HttpMethod.Post, "/API/v3/MetaDatas/BinList", new { _key = 730 }, admin))["data"], bin => (string)bin["Name"] == "By month");
        }

        [Fact]
        public async Task J23_AMetadataCategory_IsAdded_AndListed()
        {
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataCategory", new { Category = "Staffing", Available = true }, admin);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/MetaDataCategory", token: admin))["data"], category => (string)category["Category"] == "Staffing");
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/MetaDataFactGroup", token: admin))["data"], group => (string)group["FactGroupName"] == "Activity");
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataFactGroup", new { FactGroupName = "Rosters" }, admin);
            await site.Call(HttpMethod.Post, "/API/v3/MetaDataDrillThruType", new { DrillThruType = "Roster" }, admin);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/MetaDataFactGroup", token: admin))["data"], group => (string)group["FactGroupName"] == "Rosters");
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/MetaDataDrillThruType", token: admin))["data"], type => (string)type["DrillThruType"] == "Roster");
            // a user who may only view reads the lists, and adds to none of them
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [Roles] ([Name]) VALUES ('Viewer')");
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [RolePrivileges] ([RoleId], [SecEnum]) SELECT [Id], @view FROM [Roles] WHERE [Name] = 'Viewer'", new Dictionary<string, object> { { "view", (int)ValtaTo.Utilities.Helper.HLOperation.View } });
            site.NewUser("viewer@example.org", "viewers-password", "Viewer");
            string viewer = (string)(await site.SignIn("viewer@example.org", "viewers-password"))["data"]["data"];
            Assert.Equal(200, (int)(await site.Call(HttpMethod.Get, "/API/v3/MetaDataCategory", token: viewer))["httpStatus"]);
            Assert.Equal(new[] { 403, 403, 403 }, new[] { await site.Call(HttpMethod.Post, "/API/v3/MetaDataCategory", new { Category = "Viewing", Available = true }, viewer),
                await site.Call(HttpMethod.Post, "/API/v3/MetaDataFactGroup", new { FactGroupName = "Viewing" }, viewer),
                await site.Call(HttpMethod.Post, "/API/v3/MetaDataDrillThruType", new { DrillThruType = "Viewing" }, viewer) }.Select(answer => (int)answer["httpStatus"]));
        }

        [Fact]
        public async Task J24_TheAppDimensions_ListTheRolesDimension_WithItsRows()
        {
            string admin = await site.AdminToken();
            JObject dimensions = await site.Call(HttpMethod.Post, "/API/v3/AppDimension/GetAppDimensions", new { }, admin);
            JToken roles = dimensions["data"].Single(dimension => (string)dimension["Name"] == "Roles");
            JObject values = await site.Call(HttpMethod.Post, "/API/v3/AppDimension/GetAppDimensionValues", Site.Form(("Guid", (string)roles["Guid"]), ("PageNumber", "1"), ("PageSize", "50")), admin);
            Assert.Contains("CustomerAdmin", values["data"].ToString());
            JObject row = await site.Call(HttpMethod.Post, "/API/v3/AppDimension/GetAppDimensionRow", Site.Form(("AppDimensionGuid", (string)roles["Guid"]), ("AppDimensionRowId", "1")), admin);
            Assert.True((bool)row["data"]["AppDimensionRowTable"].Single()["Available"]);
        }

        [Fact]
        public async Task J36_AnAudit_IsFoundInTheAuditTrailByItsMessage()
        {
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/Audit", Site.Form(("AuditType", ((int)ValtaTo.CommonPlatform.AuditType.Audit).ToString()), ("AuditMessage", "Quarterly review")), admin);
            JObject trail = await site.Call(HttpMethod.Post, "/API/v3/Audit/GetAuditData", new { auditMessage = "Quarterly" }, admin);
            Assert.Equal("Quarterly review", (string)trail["data"]["AuditData"].Single()["AuditMessage"]);
            Assert.Equal(201, (int)(await site.Call(HttpMethod.Post, "/API/V3/Activity/Form/Audit", new { FormType = 1, dataObjectId = 5 }, admin))["statusCode"]);
        }

        [Fact]
        public async Task J38_TheLogConfiguration_IsRead_AndAClientSideExceptionIsLogged()
        {
            JObject configuration = await site.Call(HttpMethod.Get, "/API/v3/Log4net", token: await site.AdminToken());
            Assert.Equal("logs/FoundationsTrace.log", (string)configuration["data"]["TracerLog"]);
            JObject logged = await site.Call(HttpMethod.Post, "/API/v3/ClientSideExceptions", new { exception = new { Message = "Chart failed to draw", StackTrace = "at drawChart (app.js:10)" }, source = "web" }, await site.AdminToken());
            Assert.Equal(201, (int)logged["statusCode"]);
            using var log = new StreamReader(new FileStream(Path.Combine(AppContext.BaseDirectory, "logs", "FoundationsTrace.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            Assert.Contains("Chart failed to draw", log.ReadToEnd());
            // the client's log file is kept under the caller's own id, whatever id the form names
            var upload = new MultipartFormDataContent { { new StringContent("999"), "userId" }, { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("chart failed")), "file", "client.log" } };
            await site.Call(HttpMethod.Post, "/API/v3/ClientSideExceptions/UploadLogs", upload, await site.AdminToken());
            Assert.Equal(new[] { ValtaTo.BusinessLayer.UserBL.GetUserByEmail(ValtaTo.BusinessLayer.UserBL.BootstrapUserEmail, false).Id + "-client.log" },
                Foundations.CommonPlatform.DataLayer.BaseDAL.Query<string>("SELECT [FromFile] FROM [ObjectStorageAbstraction] WHERE [FromFile] LIKE '%client.log'"));
        }

        [Fact]
        public async Task J50_TheIndexPage_CarriesTheNonceOfItsContentSecurityPolicy_AndTheSecurityHeaders()
        {
            HttpResponseMessage page = await site.CreateClient().GetAsync("/ux/index.html");
            string nonce = System.Text.RegularExpressions.Regex.Match(await page.Content.ReadAsStringAsync(), "nonce=\"([^\"]+)\"").Groups[1].Value;
            Assert.Contains("'nonce-" + nonce + "'", page.Headers.GetValues("Content-Security-Policy").Single());
            Assert.Equal("nosniff", page.Headers.GetValues("X-Content-Type-Options").Single());
        }
    
        [Fact]
        public async Task J25_ABusinessParameter_IsAdded_AndListedWithItsValue()
        {
            string admin = await site.AdminToken();
            JObject added = await site.Call(HttpMethod.Post, "/API/v3/BusinessParameters", Site.Form(("Name", "Threshold"), ("Description", "Minutes threshold"), ("_DataType", "Number"), ("BPValue", "25")), admin);
            JToken parameter = (await site.Call(HttpMethod.Get, "/API/v3/BusinessParameters", token: admin))["data"]["BusinessParametersList"].Single(p => (string)p["Guid"] == (string)added["data"]["Value"]);
            Assert.Equal(("Threshold", "25"), ((string)parameter["Name"], (string)parameter["BPValue"]));
            Assert.Equal(400, (int)(await site.Call(HttpMethod.Post, "/API/v3/BusinessParameters", Site.Form(("Name", "Broken"), ("_DataType", "Number"), ("BPValue", "many")), admin))["statusCode"]);
        }

        [Fact]
        public async Task J37_AnAdministratorsQuery_IsRunAgainstTheDatabase()
        {
            JObject run = await site.Call(HttpMethod.Post, "/api/v3/RunSqlQueries/run", new { SqlRequest = new[] { "SELECT [EmailAddress] FROM [Users] WHERE [Id] = 1" } }, await site.AdminToken());
            Assert.Equal(ValtaTo.BusinessLayer.UserBL.BootstrapUserEmail, (string)run["data"]["QueryResult"]["0"][0]["EmailAddress"]);
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("CREATE PROCEDURE [sp_SiteMinutes] @siteName NVARCHAR(64), @fromDate DATETIME AS BEGIN SELECT 1 END");
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [AdminTools] ([Guid], [ToolSPName], [DisplayName]) VALUES ('6f1c2d3e-0000-4000-8000-000000000037', 'sp_SiteMinutes', 'Site minutes')");
            JObject tool = await site.Call(HttpMethod.Put, "/API/v3/Account/AdminTools", Site.Form(("Guid", "6f1c2d3e-0000-4000-8000-000000000037")), await site.AdminToken());
            Assert.Equal(new[] { "site Name", "from Date" }, tool["data"]["AdminTool"]["ParamList"].Select(parameter => (string)parameter["Name"]));
            Assert.StartsWith(Path.Combine(Path.GetTempPath(), "foundations-site-"), (string)(await site.Call(HttpMethod.Get, "/API/v3/Utility/databases", token: await site.AdminToken()))["data"].Single()["Name"]);
        }

        [Fact]
        public async Task J39_ANodeThatIsNotTheMaster_RefusesToDiscoverNodes()
        {
            JObject discovery = await site.Call(HttpMethod.Post, "/API/v3/NodeMonitor/Discovery", new { }, await site.AdminToken());
            Assert.Equal("Node is not configured as Master foundations Node", (string)discovery["data"]["statusMessage"]);
        }

        [Fact]
        public async Task J30_AFinancialTransactionOrCaseNote_ThatTheWarehouseCannotRecord_IsAnsweredAsFailed()
        {
            // the stand-in runs no stored procedure, so the warehouse's ProcedureAddFinancialTransaction and AddCaseNote fail
            string admin = await site.AdminToken();
            JObject transaction = await site.Call(HttpMethod.Post, "/API/v3/ActivePanel/AddFinancialTransactions", Site.Form(("ft.accessionnumber", "ABC123"), ("ft.transactiontype", "Charge"), ("ft.value", "25")), admin);
            Assert.Equal((400, "FINANCIAL TRANSACTION NOT ADDED"), ((int)transaction["statusCode"], (string)transaction["data"]["MessageResults"][0]["Message"]));
            JObject note = await site.Call(HttpMethod.Post, "/API/v3/ActivePanel/AddCaseNote", Site.Form(("cn.accessionnumber", "ABC123"), ("cn.note", "Called back")), admin);
            Assert.Equal((400, "CASE NOTE NOT ADDED"), ((int)note["statusCode"], (string)note["data"]["MessageResults"][0]["Message"]));
        }

        [Fact]
        public async Task J42_APacsViewersAudit_IsRecordedInTheAuditTrail()
        {
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/Audit/PACS", new { AuditType = (int)ValtaTo.CommonPlatform.AuditType.PACS_order_launch, AuditMessage = "Opened ACC-42" }, admin);
            JObject trail = await site.Call(HttpMethod.Post, "/API/v3/Audit/GetAuditData", new { auditMessage = "ACC-42" }, admin);
            Assert.Equal("PACS_order_launch", (string)trail["data"]["AuditData"].Single()["AuditType"]);
            HttpResponseMessage updates = await site.CreateClient().GetAsync("/API/Plugin/updates"), regs = await site.CreateClient().GetAsync("/API/Plugin/regs");
            Assert.Equal(("text/xml", "<?xml"), (updates.Content.Headers.ContentType.MediaType, (await updates.Content.ReadAsStringAsync())[..5]));
            Assert.Equal(("ValtaTo_Extension.reg", "Windows Registry Editor"), (regs.Content.Headers.ContentDisposition.FileName, (await regs.Content.ReadAsStringAsync())[..23]));
        }
    
        [Fact]
        public async Task J32_TheObjectViewers_AreListed_AndASmartObjectsParametersAreEncryptedForIt()
        {
            string admin = await site.AdminToken();
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/Object/Searchables", token: admin))["data"], viewer => (string)viewer["Name"] == "Report");
            JObject cipher = await site.Call(HttpMethod.Get, "/API/v3/App/EncryptString/" + Uri.EscapeDataString("{\"Key\":\"Patient\"}"), token: admin);
            string salt = (string)ValtaTo.BusinessLayer.AppSettingBL.GetAppSettingValue("EncryptionSalt", "TempSalt", true);
            Assert.Equal("{\"Key\":\"Patient\"}", ValtaTo.Utilities.Helper.GetDecryptedstring((string)cipher["data"]["Value"], salt));
            // each encryption has a nonce of its own: the same text gives another cipher
            JObject again = await site.Call(HttpMethod.Get, "/API/v3/App/EncryptString/" + Uri.EscapeDataString("{\"Key\":\"Patient\"}"), token: admin);
            Assert.NotEqual((string)cipher["data"]["Value"], (string)again["data"]["Value"]);
            Assert.Equal("Object Context Viewer key not found.", (string)(await site.Call(HttpMethod.Post, "/API/v3/SmartObject", new { ciphertxt = "" }, admin))["statusMessage"]);
        }
    
        [Fact]
        public async Task J40_AnAutoTestRun_OfARolesUsers_IsRecordedAndListed_AndItsNameTakenOnce()
        {
            string admin = await site.AdminToken();
            object run = new { RunName = "Nightly", ScopeId = (int)ValtaTo.Utilities.Helper.ScopeType.ROLE, SelectedUsers = new int[0], RoleIds = new[] { 1 } };
            JObject started = await site.Call(HttpMethod.Post, "/API/v3/AutoTest", run, admin);
            Assert.Equal("Nightly", (string)started["data"]["RunDetail"]["RunName"]);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/AutoTest/Runs", token: admin))["data"], listed => (string)listed["RunDetail"]["RunName"] == "Nightly");
            // the run goes on in the background (one at a time); it ends when its ts_end is set
            for (int i = 0; i < 50 && (await site.Call(HttpMethod.Get, "/API/v3/AutoTest/Runs", token: admin))["data"].Any(listed => listed["RunDetail"]["ts_end"].Type == JTokenType.Null); i++)
                await Task.Delay(100);
            Assert.Equal("Run name already exists.", (string)(await site.Call(HttpMethod.Post, "/API/v3/AutoTest", run, admin))["statusMessage"]);
            JObject history = await site.Call(HttpMethod.Get, "/API/v3/AutoTest/AutoTestVu", token: admin);
            JObject table = await site.Call(HttpMethod.Post, "/API/v3/visualunit/execute", Site.Form(("VisualUnitId", (string)history["data"]["vuId"]), ("WorkspaceId", (string)history["data"]["dashboardId"]),
                ("ViewerType", ((int)ValtaTo.Utilities.Helper.VisualUnitViewerType.OnlyTable).ToString())), admin);
            Assert.Contains("<th>Run Name</th>", (string)table["data"]["dataDisplayAsHtml"]);
        }
    
        [Fact]
        public async Task J34_AStoredAttachment_IsServedDecryptedByItsFileName()
        {
            var stored = ValtaTo.BusinessLayer.AbstractionBL.CreateObject(new ValtaTo.DataTransferObjects.DTO_ObjectStorageAbstraction
            {
                functionalmodule = ValtaTo.Utilities.Helper.FunctionalModule.FormsEngine, ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("site,minutes\nNorth,30\n")),
                fromFile = "minutes.csv", consumingtype = "csv", encrypt = true
            });
            HttpResponseMessage attachment = await site.Send(HttpMethod.Get, "/API/v3/ALObject/attachment?fileName=" + stored.guid + ".csv", token: await site.AdminToken());
            Assert.Equal(("text/csv", "site,minutes\nNorth,30\n"), (attachment.Content.Headers.ContentType.MediaType, await attachment.Content.ReadAsStringAsync()));
            HttpResponseMessage byName = await site.Send(HttpMethod.Get, "/API/v3/ALObject/ALObjectByFileName?filename=" + stored.guid + ".csv", token: await site.AdminToken());
            Assert.Equal(("minutes.csv", "site,minutes\nNorth,30\n"), (byName.Content.Headers.ContentDisposition.FileName, await byName.Content.ReadAsStringAsync()));
        }
    
        [Fact]
        public async Task J41_TheGuide_ListsItsSections_AndASectionItsChapters()
        {
            int guide = ValtaTo.DataLayer.FoundationsGuideDAL.InsertContentGuide("Guide", DateTime.Now, DateTime.Now,
                ValtaTo.DataLayer.FoundationsGuideDAL.InsertTranslation(new ValtaTo.DataTransferObjects.DTO_Localized { language = "en", translation = "User guide" }));
            int section = ValtaTo.DataLayer.FoundationsGuideDAL.InsertContentGuideSection("Reports", guide, DateTime.Now, DateTime.Now,
                ValtaTo.DataLayer.FoundationsGuideDAL.InsertTranslation(new ValtaTo.DataTransferObjects.DTO_Localized { language = "en", translation = "Reports" }), "", "", default, 1);
            int chapter = ValtaTo.DataLayer.FoundationsGuideDAL.InsertContentGuideChapter("Drilldown", -1, DateTime.Now, DateTime.Now);
            ValtaTo.DataLayer.FoundationsGuideDAL.InsertSectionChapterLookup(section, chapter);
            string admin = await site.AdminToken();

            JObject contents = await site.Call(HttpMethod.Get, "/API/v3/FoundationsGuide/" + guide, token: admin);
            Assert.Equal(section, (int)contents["data"]["Sections"].Single(s => (string)s["Name"] == "Reports")["Id"]);
            JObject chapters = await site.Call(HttpMethod.Get, "/API/v3/FoundationsGuide/sections/" + section, token: admin);
            Assert.Equal(chapter, (int)chapters["data"]["Chapters"].Single()["Id"]);
        }
    
        [Fact]
        public async Task J33_AnIndexedDocument_IsReadByItsKey_AndFoundByAPhrase()
        {
            string url = ElasticsearchStandIn.ElasticServer.Start(Path.Combine(Path.GetTempPath(), "es-" + Guid.NewGuid().ToString("N")));
            Foundations.CommonPlatform.DataLayer.AppSettingDAL.CheckAndUpdateAppSetting("elasticConfig",
                "{\"url\": \"" + url + "\", \"username\": \"elastic\", \"password\": \"x\", \"enabled\": \"true\", \"keepAliveConfig\":[{\"key\":\"\", \"index\":\"\"}]}");
            ValtaTo.BusinessLayer.ElasticSearchBL.Initialize();
            await Foundations.CoreQuery.ElasticSearchDAL.CreateElasticIndexIfNotExistsAsync("guide_1");
            await Foundations.CoreQuery.ElasticSearchDAL.BulkIndexDocumentsAsync("guide_1",
                new List<Dictionary<string, string>> { new Dictionary<string, string> { { "en", "Drilldown in Reports" }, { "Id", "7" } } }, document => document["Id"]);
            string admin = await site.AdminToken();

            Assert.Equal("Drilldown in Reports", (string)(await site.Call(HttpMethod.Get, "/API/v3/ElasticSearch/guide_1/7", token: admin))["data"]["Value"]["en"]);
            JObject found = await site.Call(HttpMethod.Get, "/API/v3/ElasticSearch/search/guide_1/match_phrase/en/drilldown/en", token: admin);
            Assert.Equal("Drilldown in Reports", (string)found["data"]["Value"].Single()["en"]);
            JObject queried = await site.Call(HttpMethod.Get, "/API/v3/ElasticSearch/search/guide_1/query_string/en/reports/en", token: admin);
            Assert.Equal("Drilldown in Reports", (string)queried["data"]["Value"].Single()["en"]);
        }
    
        [Fact]
        public async Task J35_AFileUploadedToADataSource_IsHandedToItsLoadFolder_AndListedAsItsUpload()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "listener-" + Guid.NewGuid().ToString("N"))).FullName;
            Directory.CreateDirectory(Path.Combine(folder, "load", "Unprocessed"));
            Foundations.CommonPlatform.DataLayer.AppSettingDAL.CheckAndUpdateAppSetting("TempFolder", Path.Combine(folder, "temp"));
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [Customers] ([CustomerGuid], [Name]) VALUES ('clinic', 'Clinic')");
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [DataLoadListeners] ([Guid], [Name], [CustomerId], [Type], [Node]) VALUES ('visits', 'Visits upload', 1, 'Data_Upload', 'local')");
            int listener = Foundations.CommonPlatform.DataLayer.BaseDAL.Query<int>("SELECT MAX([Id]) FROM [DataLoadListeners]").Single();
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [DataLoadListenerPrograms] ([ListenerId], [IsDefault], [LoadProgramPath], [LoadFileProcessPath]) VALUES (@listener, 1, @program, @load)",
                new Dictionary<string, object> { { "listener", listener }, { "program", folder }, { "load", Path.Combine(folder, "load") } });
            string admin = await site.AdminToken();
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/DataListners", token: admin))["data"], source => (string)source["Name"] == "Visits upload");

            var upload = new MultipartFormDataContent { { new StringContent(listener.ToString()), "hidden_listener_id" }, { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("site,minutes\nNorth,30\n")), "file", "visits.csv" } };
            await site.Call(HttpMethod.Post, "/API/v3/UploadFile", upload, admin);
            JToken uploaded = (await site.Call(HttpMethod.Get, "/API/v3/DataListners/ViewUploads/" + listener, token: admin))["data"]["FileDetails"].Single();
            Assert.Equal("visits.csv", (string)uploaded["OriginalFileName"]);
            Assert.Equal("site,minutes\nNorth,30\n", File.ReadAllText(Path.Combine(folder, "load", "Unprocessed", (string)uploaded["LoadFileName"])));
        }

        [Fact]
        public async Task J35_AnUploadClient_DeliversAFileToItsDataSourcesDownloadFolder_WithTheTokenTheVendorGaveIt()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"), "downloader", "data")).Parent.Parent.FullName;
            _ = site.Server;
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute("INSERT INTO [Customers] ([CustomerGuid], [Name], [SecretKey]) VALUES ('lab', 'Lab', 'lab-secret')");
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute(@"INSERT INTO [DataLoadListeners] ([Guid], [Name], [CustomerId], [Type], [Node])
                SELECT 'results', 'Lab results', [Id], 'Data_Upload', 'local' FROM [Customers] WHERE [CustomerGuid] = 'lab'");
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute(@"INSERT INTO [DataLoadListenerPrograms] ([ListenerId], [IsDefault], [LoadProgramPath], [LoadFileDownloadPath])
                SELECT [Id], 1, @folder, @folder FROM [DataLoadListeners] WHERE [Guid] = 'results'", new Dictionary<string, object> { { "folder", folder } });

            JObject vended = await site.Call(HttpMethod.Post, "/API/v3/TokenVendor/getFoundationsToken", new { SecretKey = "lab-secret", CustomerGuid = "lab" });
            HttpRequestMessage upload = new HttpRequestMessage(HttpMethod.Post, "/API/v3/UploadFile/xferUtilityUpload")
            {
                Content = System.Net.Http.Json.JsonContent.Create(new { CustomerGuid = "lab", ListenerGuid = "results", FileName = "results.csv", FileInBytes = System.Text.Encoding.UTF8.GetBytes("test,value\nHbA1c,6.1\n") })
            };
            upload.Headers.Add("hl-user-token", (string)vended["data"]["data"]["token"]);
            upload.Headers.Add("hl-secret-key", "lab-secret");
            upload.Headers.Add("hl-customer-guid", "lab");
            await site.CreateClient().SendAsync(upload);
            Assert.Equal("test,value\nHbA1c,6.1\n", File.ReadAllText(Path.Combine(folder, "downloader", "data", "results.csv")));
        }
    }
}
