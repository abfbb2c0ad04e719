using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using Xunit;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The administrator's jobs over users, over HTTP (jobs.md J07–J11): approving, inviting, acting as another user,
    /// workspaces and sharing them.
    /// </summary>
    [Collection("Site")]
    public class UserAdminJobTests
    {
        private readonly Site site;

        public UserAdminJobTests(Site site) => this.site = site;

        [Fact]
        public async Task J07_ARegisteredUser_IsListedAsWaiting_AndSignsInOnceTheAdministratorApprovesIt()
        {
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/Account", new
            {
                firstName = "Pat", lastName = "Pending", emailAddress = "pat@example.org", password = await site.Encrypt("first-password"),
                ReenterPassword = await site.Encrypt("first-password"), AgreeTOS = true, roleId = ValtaTo.DataLayer.RoleDAL.GetRoleInfo("CustomerAdmin")
            });
            JObject waiting = await site.Call(HttpMethod.Post, "/API/v3/ManageUsers/UsersbyStatus", new { userStatus = "FULLY_REGISTERED" }, admin);
            int patId = (int)waiting["data"]["usersData"].Single(user => (string)user["EmailAddress"] == "pat@example.org")["Id"];
            Assert.Equal(UserBL.ERR_ACCOUNT_NOT_ACTIVE, (string)(await site.SignIn("pat@example.org", "first-password"))["data"]["MessageResults"][0]["Message"]);

            await site.Call(HttpMethod.Put, "/API/v3/ManageUsers", Site.Form(("userId", patId.ToString())), admin);
            Assert.True((bool)(await site.SignIn("pat@example.org", "first-password"))["data"]["Status"]);
            JObject active = await site.Call(HttpMethod.Post, "/API/v3/ManageUsers/UsersbyStatus", new { userStatus = "Active" }, admin);
            // a registration names no role of its own: the approved user holds the User role
            Assert.Equal(ValtaTo.DataLayer.RoleDAL.GetRoleInfo("User"), (int)active["data"]["usersData"].Single(user => (string)user["EmailAddress"] == "pat@example.org")["RoleId"]);
            int statusField = Foundations.CommonPlatform.DataLayer.BaseDAL.Query<int>("SELECT [FieldKey] FROM [MetaDataPaletteConfiguration] WHERE [FieldName] = 'User Status'").Single();
            JObject statuses = await site.Call(HttpMethod.Post, "/API/v3/ManageUsers/User/AttributesValues", Site.Form(("listid", statusField.ToString()), ("filtertext", "")), admin);
            Assert.Equal(new[] { "ACTIVE", "DELETED", "FULLY_REGISTERED" }, statuses["data"]["userAttributesValueList"]["ValueList"].Select(status => (string)status["DisplayText"]).Order());
        }

        [Fact]
        public async Task J08_AnInvitation_IsMailedToTheInvitee_AndListedAsInvited()
        {
            string admin = await site.AdminToken();
            await site.Call(HttpMethod.Post, "/API/v3/Invite/SendInvite", new { invitees = new[] { new { FirstName = "Ivy", LastName = "Invitee", EmailAddress = "ivy@example.org" } }, message = "Join our reports" }, admin);
            string mail = site.MailTo("ivy@example.org");
            Assert.Contains("Join our reports", mail);
            Assert.Matches(@"href=""https?://[^/""]+/ux/index\.html#register\?refid=", mail);
            JObject invitees = await site.Call(HttpMethod.Get, "/API/v3/Invite", token: admin);
            Assert.Equal("Invited", (string)invitees["data"].Single(invitee => (string)invitee["EmailAddress"] == "ivy@example.org")["Status"]);
            await site.Call(HttpMethod.Post, "/API/v3/Account", new { firstName = "Ivy", lastName = "Invitee", emailAddress = "ivy@example.org", password = await site.Encrypt("ivys-password"),
                ReenterPassword = await site.Encrypt("ivys-password"), AgreeTOS = true });
            invitees = await site.Call(HttpMethod.Get, "/API/v3/Invite", token: admin);
            Assert.Equal("Registered", (string)invitees["data"].Single(invitee => (string)invitee["EmailAddress"] == "ivy@example.org")["Status"]);
        }

        [Fact]
        public async Task J09_TheAdministrator_ActsAsAnotherUser_AndComesBack()
        {
            site.NewUser("dan@example.org", "first-password");
            string admin = await site.AdminToken();
            JObject found = await site.Call(HttpMethod.Post, "/API/v3/Proxy/FilteredUsers_Proxy", new { searchstring = "dan" }, admin);
            int danId = (int)found["data"]["proxyUserList"].Single()["id"];

            Assert.True((bool)(await site.Call(HttpMethod.Post, "/API/v3/Proxy/SwitchToProxyUser", new { userId = danId }, admin))["data"]["SwitchToProxy"]);
            Assert.Equal("dan@example.org", (string)(await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: admin))["data"]["AccountInfo"]["email"]);
            string dan = (string)(await site.SignIn("dan@example.org", "first-password"))["data"]["data"];
            await site.Call(HttpMethod.Put, "/API/v3/Account/me/generalSettings", new { firstName = "Daniel", lastName = "Dean" }, dan);
            Assert.Equal("Daniel", (string)(await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: admin))["data"]["AccountInfo"]["firstName"]);
            await site.Call(HttpMethod.Post, "/API/v3/Proxy/ExitProxyUser", token: admin);
            Assert.Equal(UserBL.BootstrapUserEmail, (string)(await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: admin))["data"]["AccountInfo"]["email"]);
        }

        [Fact]
        public async Task J10_AWorkspace_IsCreated_ListedAsMine_Opened_AndDeleted()
        {
            string admin = await site.AdminToken();
            JObject created = await site.Call(HttpMethod.Post, "/API/v3/Workspace", Site.Form(("Name", "Quality"), ("Description", "Quality reports"), ("PrivacyLock", ((int)ValtaTo.Utilities.Helper.PrivacyLock.NotLocked).ToString())), admin);
            (string wsid, int id) = ((string)created["data"]["Guid"], (int)created["data"]["dashBoardId"]);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/Workspace/My", token: admin))["data"], workspace => (string)workspace["wsid"] == wsid);
            Assert.Equal("Quality", (string)(await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + wsid, token: admin))["data"]["Name"]);
            // it takes a report and gives it up; checking that it may be deleted leaves it
            (int minutes, _, _) = await ReportData.Make(site);
            await site.Call(HttpMethod.Post, "/API/v3/Workspace/" + wsid + "/visualunits", Site.Form(("WorkspaceId", id.ToString()), ("VisualUnits[0].VisualUnitId", minutes.ToString())), admin);
            Assert.Equal(minutes, (int)(await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + wsid + "/visualunits", token: admin))["data"].Single()["id"]);
            Assert.True((bool)(await site.Call(HttpMethod.Delete, "/API/v3/Workspace/" + wsid + "/visualunits", Site.Form(("visualUnitId", minutes.ToString())), admin))["data"]["Value"]);
            Assert.Empty((await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + wsid + "/visualunits", token: admin))["data"]);
            Assert.True((bool)(await site.Call(HttpMethod.Post, "/API/v3/Workspace/CheckDelete", Site.Form(("dashBoardId", id.ToString())), admin))["data"]["allowDelete"]);
            Assert.Equal("Quality", (string)(await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + wsid, token: admin))["data"]["Name"]);
            await site.Call(HttpMethod.Put, "/API/v3/visualunit/favourite", Site.Form(("VisualUnitId", minutes.ToString())), admin);
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/Workspace/My", token: admin))["data"], workspace => ((string)workspace["Name"]).EndsWith("Favorites"));

            Assert.True((bool)(await site.Call(HttpMethod.Delete, "/API/v3/Workspace/DeleteWorkspace", Site.Form(("dashBoardId", id.ToString())), admin))["data"]["Value"]);
            Assert.DoesNotContain((await site.Call(HttpMethod.Get, "/API/v3/Workspace/My", token: admin))["data"], workspace => (string)workspace["wsid"] == wsid);
        }

        [Fact]
        public async Task J11_AWorkspaceSharedWithAUser_IsOpenToThatUser_AndNotBefore()
        {
            int eveId = site.NewUser("eve@example.org", "first-password");
            string admin = await site.AdminToken(), eve = (string)(await site.SignIn("eve@example.org", "first-password"))["data"]["data"];
            JObject created = await site.Call(HttpMethod.Post, "/API/v3/Workspace", Site.Form(("Name", "Shared"), ("Description", "For Eve"), ("PrivacyLock", ((int)ValtaTo.Utilities.Helper.PrivacyLock.NotLocked).ToString())), admin);
            (string wsid, int id) = ((string)created["data"]["Guid"], (int)created["data"]["dashBoardId"]);
            Assert.Equal("UNAUTHORISED ACCESS", (string)(await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + wsid, token: eve))["statusMessage"]);

            JObject shared = await site.Call(HttpMethod.Put, "/API/v3/Account/ShareDashBoard_Users", Site.Form(("dashBoardId", id.ToString()), ("userId", eveId.ToString())), admin);
            Assert.Equal("Test eve", (string)shared["data"]["sharedUsersName"].Single());
            Assert.Contains((await site.Call(HttpMethod.Get, "/API/v3/Notifications/my", token: eve))["data"], notification => (string)notification["TargetText"] == "Foundations Administrator shared the workspace Shared");
            Assert.Equal("SHARE", (string)(await site.Call(HttpMethod.Post, "/API/v3/Account/SharedUsers_Dashboard", Site.Form(("dashBoardId", id.ToString())), admin))["data"].Single()["ShareType"]);
            Assert.Equal("Shared", (string)(await site.Call(HttpMethod.Get, "/API/v3/Workspace/" + wsid, token: eve))["data"]["Name"]);
        }
    }
}
