using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The request modules over HTTP, switched on in the site's settings before the start (jobs.md J26–J29): forms, help
    /// requests, leave requests and workload requests.
    /// </summary>
    [Collection("Site")]
    public class RequestJobTests
    {
        private readonly Site site;

        public RequestJobTests(Site site) => this.site = site;

        [Fact]
        public async Task J26_AFormsSchema_IsGeneratedFromItsConfiguration_FoundByName_AndItsListReadInOrder()
        {
            string admin = await site.AdminToken();
            BaseDAL.Execute("INSERT INTO [z_Form_Config] ([Template], [FormName], [TableName], [Description]) VALUES ('case', 'IntakeForm', 'Users', 'Intake')");
            BaseDAL.Execute("INSERT INTO [z_Form_Widgets] ([FormConfigId], [WidgetId], [SectionGroup]) SELECT [FormConfigId], 'visitDate', 1 FROM [z_Form_Config] WHERE [FormName] = 'IntakeForm'");
            BaseDAL.Execute("CREATE TABLE [dim_Color] ([_key] INT PRIMARY KEY, [FriendlyName] NVARCHAR(64), [DisplayOrder] INT); INSERT INTO [dim_Color] VALUES (1, 'Red', 2), (2, 'Blue', 1)");
            BaseDAL.Execute("INSERT INTO [z_dim_Form_multiselectFields] ([FriendlyName], [ETLMatchValue]) VALUES ('colorsList', 'dim_Color')");
            // the forms and lists are read at the start, as after a restart
            (FormsGen2BL.Forms, FormsGen2BL.MultiselectTableList) = (null, null);
            FormsGen2BL.Initialize("test");

            Assert.Contains("Configuration for :IntakeForm | Success", (string)(await site.Call(HttpMethod.Get, "/API/v3/FORMENGINE/GenerateFormSchemas", token: admin))["data"]["CurrentForm"]);
            Assert.Equal("true", (string)(await site.Call(HttpMethod.Post, "/API/v3/FORMENGINE/CheckOrGetForm", new { FormName = "IntakeForm" }, admin))["data"]["formExists"]);
            JObject colors = await site.Call(HttpMethod.Post, "/API/v3/FORMENGINE/List", new { flag = "colorsList" }, admin);
            Assert.Equal(new[] { "2 Blue", "1 Red" }, colors["data"].Select(color => (int)color["_key"] + " " + (string)color["Value"]));
        }

        [Fact]
        public async Task J27_AHelpRequest_ReadsBackAssignedToItsCreator_WithItsDescriptionAndItsAttachmentToDownload()
        {
            string admin = await site.AdminToken();
            JObject menu = await site.Call(HttpMethod.Get, "/API/v3/Help/OptionMenu", token: admin);
            Assert.Contains(menu["data"]["helplistItems"], list => list.Select(item => (string)item["value"]).Contains("Urgent"));
            JObject added = await site.Call(HttpMethod.Post, "/API/v3/Help/HelpRequest", Site.Form(("subject", "Export fails"), ("body", "The PDF export fails"), ("priority", "High"),
                ("helpRequestGuid", Guid.NewGuid().ToString())), admin);
            int id = (int)added["data"]["HelpRequestId"];
            Assert.True((bool)added["data"]["AddHelRequest"]);
            var upload = new MultipartFormDataContent { { new StringContent(id.ToString()), "helpRequestId" }, { new StringContent("screenshot"), "helpRequestNote" },
                { new ByteArrayContent(new byte[] { 137, 80, 78, 71 }), "file", "shot.png" } };
            await site.Call(HttpMethod.Post, "/API/v3/Help/uploadAttachment", upload, admin);

            JObject read = await site.Call(HttpMethod.Post, "/API/v3/Help/RequestWithNotes", new { HelpRequestId = id }, admin);
            Assert.Equal(("Foundations Administrator", 2), ((string)read["data"]["assignedUser"], (int)read["data"]["notesCount"]));
            string notes = (string)read["data"]["notesAsHtml"];
            Assert.Contains("The PDF export fails", notes);
            string download = System.Text.RegularExpressions.Regex.Match(notes, @"/API/v3/Help/getAttachment\?commentId=\d+").Value;
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, await (await site.Send(HttpMethod.Get, download, token: admin)).Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task J28_ALeaveRequest_IsCreatedAndChangedByItsRequester_ApprovedByAManager_AndListed()
        {
            // the leave manager's set-up runs at the start; the providers are the users (the site's provider field on Users)
            _ = site.Server;
            for (int i = 0; i < 300 && BaseDAL.Query<int>("SELECT COUNT(*) FROM [MetaDataTable] WHERE [TableName] = 'LMS_Request'").Single() == 0; i++)
                await Task.Delay(100);
            BaseDAL.Execute("INSERT INTO [MetaDataField] ([FieldKey], [ColumnName], [TableName], [DimensionTableJoinKey]) VALUES (720, 'DisplayName', 'Users', 'Id')");
            AppSettingDAL.CheckAndUpdateAppSetting("ProviderId", "720");
            BaseDAL.Execute("INSERT INTO [LMS_dim_vacationtype] ([_key], [FriendlyName]) VALUES (1, 'Annual leave')");
            int adaId = site.NewUser("ada@example.org", "first-password"), leeId = site.NewUser("lee@example.org", "first-password", "CustomerAdmin");
            foreach (int userId in new[] { adaId, leeId })
            {
                UserDAL.SetUserAttributes(userId, new List<DTO_UserAttribute> { new DTO_UserAttribute { MetaDataId = 720, KeyValues = new List<int> { userId } } });
                UserDAL.ForgetCachedUser(userId);
            }
            string ada = (string)(await site.SignIn("ada@example.org", "first-password"))["data"]["data"], lee = (string)(await site.SignIn("lee@example.org", "first-password"))["data"]["data"];

            JObject created = await site.Call(HttpMethod.Post, "/API/v3/LeaveManager", new { requester = new { jsonSafeId = adaId }, vacationType = 1,
                requestStatus = (int)LMS_LeaveRequestStatus.PENDING, startingDateTime = "2027-01-04T08:00:00Z", endingDateTime = "2027-01-08T17:00:00Z", comments = new[] { new { Comment = "Family trip" } } }, ada);
            int id = (int)created["data"]["id"];
            Assert.Contains("leave request ID: " + id, site.MailTo("lee@example.org"));
            JObject read = (JObject)(await site.Call(HttpMethod.Get, "/API/v3/LeaveManager/" + id, token: ada))["data"];
            read["endingDateTime"] = "2027-01-09T17:00:00Z";
            Assert.Equal("Leave request has been updated successfully", (string)(await site.Call(HttpMethod.Put, "/API/v3/LeaveManager/" + id, Json(read), ada))["data"]["MessageResults"].Last["Message"]);

            read = (JObject)(await site.Call(HttpMethod.Get, "/API/v3/LeaveManager/" + id, token: lee))["data"];
            read["requestStatus"] = (int)LMS_LeaveRequestStatus.APPROVED;
            await site.Call(HttpMethod.Put, "/API/v3/LeaveManager/" + id, Json(read), lee);
            DTO_LeaveApplication approved = LeaveManagerBL.GetLeaveDetails(id);
            Assert.Equal(((int)LMS_LeaveRequestStatus.APPROVED, leeId, new DateTime(2027, 1, 9, 17, 0, 0)), (approved.fk_RequestStatus, approved.ApproverUserId, approved.ts_EndingDateTime.ToUniversalTime()));
            Assert.Contains("has approved the Annual leave leave request ID: " + id, site.MailTo("ada@example.org"));

            JObject listed = await site.Call(HttpMethod.Post, "/API/v3/visualunit/execute", Site.Form(("VisualUnitId", VisualUnitDAL.GetVisualUnitByGuid("VuAllLeaves").VisualUnitId.ToString()),
                ("WorkspaceId", DashBoardDAL.GetDashBoardByGuid("AllLeaveRequests").DashBoardId.ToString()), ("ViewerType", ((int)VisualUnitViewerType.OnlyTable).ToString())), lee);
            Assert.Equal(1, (int)JArray.Parse((string)listed["data"]["reportData"]).Single()["MeasureValue"]);
        }

        private static StringContent Json(JObject body) => new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json");

        [Fact]
        public async Task J29_WorkloadRequests_AreListedForAllSites_OrForTheSitesAsked()
        {
            string admin = await site.AdminToken();
            foreach (int siteId in new[] { 1, 2 })
                await site.Call(HttpMethod.Post, "/API/v3/wlm/save", new { id = -1, siteId, requestStatus = (int)WLMStatus.pending, priority = 1, requestType = 1, TZCode = "Eastern",
                    startingDate = "2027-01-04", startingTime = "08:00", endingDate = "2027-01-04", endingTime = "16:00" }, admin);
            Assert.Equal(new[] { 1, 2 }, (await site.Call(HttpMethod.Post, "/API/v3/wlm/workloadlist", (int)WLMStatus.pending, admin))["data"].Select(request => (int)request["siteId"]).Order());
            Assert.Equal(2, (int)(await site.Call(HttpMethod.Post, "/API/v3/wlm/list/" + (int)WLMStatus.pending, new[] { 2 }, admin))["data"].Single()["siteId"]);
        }
    }
}
