using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using Xunit;

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The jobs of signing in and of one's own account, over HTTP (jobs.md J01, J03–J06).
    /// </summary>
    [Collection("Site")]
    public class AccountJobTests
    {
        private readonly Site site;

        public AccountJobTests(Site site) => this.site = site;

        [Fact]
        public async Task J01_ASignedInUser_ReadsItsPrivileges_RefreshesItsToken_AndSignsOut()
        {
            string token = (string)(await site.SignIn(UserBL.BootstrapUserEmail, "change-me-first"))["data"]["data"];
            JObject acl = await site.Call(HttpMethod.Get, "/API/v3/Account/GetACL", token: token);
            Assert.Contains("MANAGE_PRIVILEGE", acl["data"].Values<string>());

            JObject refreshed = await site.Call(HttpMethod.Get, "/API/v3/Account/token/refresh", token: token);
            string newToken = (string)refreshed["data"]["data"];
            Assert.Equal(401, (int)(await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: token))["httpStatus"]);

            JObject signedOut = await site.Call(HttpMethod.Post, "/API/v3/Account/SignOut", token: newToken);
            Assert.True((bool)signedOut["data"]["Value"]);
            Assert.Equal(401, (int)(await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: newToken))["httpStatus"]);
        }
    
        [Fact]
        public async Task J02_AnOpenIdSignIn_WithTheProvidersCode_GivesATokenOfTheUserItNames()
        {
            site.NewUser("grace@example.org", "correct-horse");
            string tokenUrl = OpenIdProviderStandIn.OpenIdProvider.Start("https://idp.example");
            Foundations.CommonPlatform.DataLayer.BaseDAL.Execute(@"INSERT INTO [OpenIDProviders] ([OpenIdProvider], [OpenIdClientId], [OpenIdClientSecret], [OpenIDISS], [OpenIdTokenURL], [OpenIdRedirectURL])
                VALUES ('Okta', 'foundations', 'secret', 'https://idp.example', '" + tokenUrl + "', '/sso')");
            ExternalAuthenticationBL.Initialize();
            JToken provider = (await site.Call(HttpMethod.Get, "/API/v3/SSO/SSOProviders"))["data"][0];
            Assert.Equal(("Okta", null), ((string)provider["OpenIdProvider"], provider["OpenIdClientSecret"]));

            HttpRequestMessage login = new HttpRequestMessage(HttpMethod.Post, "/API/v3/SSO/OpenIDLogin/v1");
            foreach ((string name, string value) in new[] { ("code", "grace@example.org"), ("state", "s1"), ("hlState", "s1"), ("openIdProvider", "okta") })
                login.Headers.Add(name, value);
            JObject answer = JObject.Parse(await (await site.CreateClient().SendAsync(login)).Content.ReadAsStringAsync());
            JObject me = await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: (string)answer["data"]);
            Assert.Equal("grace@example.org", (string)me["data"]["AccountInfo"]["email"]);
        }

        [Fact]
        public async Task J02_ACardOfATrustedRoot_SignsInItsHolder_AndAnUntrustedCardIsRefused()
        {
            site.NewUser("piv@example.org", "first-password");
            // a card's certificate, self-signed (its own root), as the proxy in front hands it on: PEM on one line
            (string Header, string Thumbprint) Card()
            {
                using RSA key = RSA.Create(2048);
                using X509Certificate2 card = new CertificateRequest("CN=Card Holder, E=piv@example.org", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                return (card.ExportCertificatePem().Replace("\n", " "), card.Thumbprint);
            }
            async Task<JObject> SignIn(string header)
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "/API/v3/SSO/PIVSignIn");
                request.Headers.Add("X-Client-Cert", header);
                return JObject.Parse(await (await site.CreateClient().SendAsync(request)).Content.ReadAsStringAsync());
            }
            (string trusted, string thumbprint) = Card();
            Foundations.CommonPlatform.DataLayer.AppSettingDAL.CheckAndUpdateAppSetting("PIVTrustedRoot", thumbprint);
            JObject me = await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: (string)(await SignIn(trusted))["data"]["token"]);
            Assert.Equal("piv@example.org", (string)me["data"]["AccountInfo"]["email"]);
            Assert.Equal("Certificate not issued by a trusted authority.", (string)(await SignIn(Card().Header))["statusMessage"]);
            // the header of a caller on another machine, with no proxy in front, is not taken for a card
            Microsoft.AspNetCore.Http.HttpContext direct = await site.Server.SendAsync(context =>
            {
                context.Connection.RemoteIpAddress = System.Net.IPAddress.Parse("192.0.2.10");
                context.Request.Path = "/API/v3/SSO/PIVSignIn";
                context.Request.Headers["X-Client-Cert"] = trusted;
            });
            Assert.Equal("Client Certificate is not found.", (string)JObject.Parse(await new StreamReader(direct.Response.Body).ReadToEndAsync())["statusMessage"]);
        }

        [Fact]
        public async Task J03_ARegisteredUser_OnceApproved_SetsANewPasswordThroughTheMailedLink()
        {
            JObject registered = await site.Call(HttpMethod.Post, "/API/v3/Account", new
            {
                firstName = "Alan", lastName = "Turing", emailAddress = "alan@example.org", password = await site.Encrypt("first-password"),
                ReenterPassword = await site.Encrypt("first-password"), AgreeTOS = true
            });
            Assert.Equal("FULLY_REGISTERED", (string)registered["data"]["userStatus"]);
            DTO_User alan = UserBL.GetUserByEmail("alan@example.org", false);
            ValtaTo.DataLayer.UserDAL.UpdateUser(alan.Id, new Dictionary<string, object> { { "UserStatusId", (int)ValtaTo.Utilities.Helper.UserStatus.ACTIVE } });
            ValtaTo.DataLayer.UserDAL.ForgetCachedUser(alan.Id);

            await site.Call(HttpMethod.Post, "/API/v3/Page/forgotpassword", new { EmailAddress = "alan@example.org" });
            System.Text.RegularExpressions.Match link = System.Text.RegularExpressions.Regex.Match(site.MailTo("alan@example.org"), @"#resetpassword\?id=(\d+)&(?:amp;)?timeid=(\d+)&(?:amp;)?linkguid=([0-9a-f-]+)");
            (string id, string timeId, string linkGuid) = (link.Groups[1].Value, link.Groups[2].Value, link.Groups[3].Value);
            Assert.True((bool)(await site.Call(HttpMethod.Post, "/API/v3/Page/verifypassword", new { Id = id, TimeId = timeId, linkguid = linkGuid }))["data"]["Value"]);
            // alan's link sent with another user's id sets no one's password
            int omarId = site.NewUser("omar@example.org", "omars-password");
            await site.Call(HttpMethod.Put, "/API/v3/Page/password", Site.Form(("Id", omarId.ToString()), ("TimeId", timeId), ("linkguid", linkGuid),
                ("Password", await site.Encrypt("hijacked")), ("ReenterPassword", await site.Encrypt("hijacked"))));
            Assert.True((bool)(await site.SignIn("omar@example.org", "omars-password"))["data"]["Status"]);
            await site.Call(HttpMethod.Put, "/API/v3/Page/password", Site.Form(("Id", id), ("TimeId", timeId), ("linkguid", linkGuid),
                ("Password", await site.Encrypt("second-password")), ("ReenterPassword", await site.Encrypt("second-password"))));

            Assert.False((bool)(await site.SignIn("alan@example.org", "first-password"))["data"]["Status"]);
            Assert.True((bool)(await site.SignIn("alan@example.org", "second-password"))["data"]["Status"]);
        }

        [Fact]
        public async Task J04_TheContactForm_RecordsAValidMessage_AndRefusesABadAddress()
        {
            JObject sent = await site.Call(HttpMethod.Post, "/API/v3/Page/contact", new { FullName = "Ada", EmailAddress = "ada@example.org", Message = "The report is empty." });
            Assert.Equal("Success. Thank you for contacting us.", (string)sent["data"]["Value"]);
            Assert.Equal(1, Foundations.CommonPlatform.DataLayer.BaseDAL.Query<int>("SELECT COUNT(*) FROM [ContactSupport] WHERE [Message] = 'The report is empty.'").Single());

            JObject refused = await site.Call(HttpMethod.Post, "/API/v3/Page/contact", new { FullName = "Ada", EmailAddress = "not-an-address", Message = "Hello" });
            Assert.Contains(refused["data"]["MessageResults"], result => ((string)result["Message"]).StartsWith("Sorry, operation failed."));
        }

        [Fact]
        public async Task J05_AUser_RenamesItself_AndChangesItsPassword_WithTheCurrentOne()
        {
            site.NewUser("linus@example.org", "first-password");
            string token = (string)(await site.SignIn("linus@example.org", "first-password"))["data"]["data"];
            await site.Call(HttpMethod.Put, "/API/v3/Account/me/generalSettings", new { firstName = "Linus", lastName = "Pauling" }, token);
            Assert.Equal("Linus Pauling", (string)(await site.Call(HttpMethod.Get, "/API/v3/Account/me", token: token))["data"]["AccountInfo"]["name"]);

            JObject wrong = await site.Call(HttpMethod.Put, "/API/v3/Account/me/password", new { oldPassword = await site.Encrypt("guess"), newPassword = await site.Encrypt("second-password"), ReenterPassword = await site.Encrypt("second-password") }, token);
            Assert.Contains(wrong["data"]["MessageResults"], result => (string)result["Message"] == UserBL.ERR_OLD_PASSWORD_WRONG);
            await site.Call(HttpMethod.Put, "/API/v3/Account/me/password", new { oldPassword = await site.Encrypt("first-password"), newPassword = await site.Encrypt("second-password"), ReenterPassword = await site.Encrypt("second-password") }, token);
            Assert.True((bool)(await site.SignIn("linus@example.org", "second-password"))["data"]["Status"]);
            // changed with the other settings, the password is not sent back
            HttpResponseMessage settings = await site.Send(HttpMethod.Put, "/API/v3/Account/me", new { AccountInfo = new { firstName = "Linus", lastName = "Pauling", oldPassword = await site.Encrypt("second-password"),
                newPassword = await site.Encrypt("third-password"), ReenterPassword = await site.Encrypt("third-password") } }, token);
            Assert.DoesNotContain("-password", await settings.Content.ReadAsStringAsync());
            Assert.True((bool)(await site.SignIn("linus@example.org", "third-password"))["data"]["Status"]);
        }

        [Fact]
        public async Task J06_TheAppsSettings_ReleaseNotesAndPublicSettings_AreServed()
        {
            JObject notes = await site.Call(HttpMethod.Post, "/API/v3/App/GetReleaseNotes", token: await site.AdminToken());
            Assert.Equal("1.0.0", (string)notes["data"]["version"]);
            JObject settings = await site.Call(HttpMethod.Get, "/API/v3/App/Settings/Public");
            Assert.Equal(("1.0.0", "en-US"), ((string)settings["data"]["buildVersion"], (string)settings["data"]["cultureInfo"]["cultureName"]));
            JObject protectedSettings = await site.Call(HttpMethod.Get, "/API/v3/App/Settings/Protected", token: await site.AdminToken());
            Assert.Equal(200, (int)protectedSettings["httpStatus"]);
        }
    }
}
