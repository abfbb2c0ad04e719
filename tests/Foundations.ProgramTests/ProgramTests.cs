using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Foundations.ProgramTests
{
    /// <summary>
    /// The program as it starts (Program.Main, its settings and the bootstrap), on a fresh stand-in database, answering
    /// over HTTP; one for the whole run, shared by the test classes of the collection "Site".
    /// </summary>
    public sealed class Site : WebApplicationFactory<Program>
    {
        private readonly string databaseFile = Path.Combine(Path.GetTempPath(), "foundations-site-" + Guid.NewGuid().ToString("N") + ".db");

        /// <summary>
        /// Where the SMTP receiver keeps the mail that the program sends (to SMTPServerName:SMTPServerPort of appsettings.json).
        /// </summary>
        public string MailFolder { get; } = Path.Combine(Path.GetTempPath(), "foundations-mail-" + Guid.NewGuid().ToString("N"));

        public Site()
        {
            // the bootstrap's threads go on using the database until the run ends
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                File.Delete(databaseFile);
                Directory.Delete(MailFolder, true);
            };
            // the modules that a site switches on in its app settings before a start (README): forms, leave and workload requests
            using (var connection = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + databaseFile + ";Pooling=False"))
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = @"CREATE TABLE [AppSettings] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] NVARCHAR(256) NOT NULL, [Value] TEXT NULL, [Description] NVARCHAR(1024) NULL);
                    INSERT INTO [AppSettings] ([Name], [Value]) VALUES ('EnableFormsGen2', 'Yes'), ('EnableLeaveManager', 'Yes'), ('EnableLMSNotifications', 'Yes'), ('WorkloadRequestManager', 'Yes')";
                command.ExecuteNonQuery();
            }
            SmtpReceiver.SmtpServer.Start(MailFolder, ValtaTo.Utilities.Helper.ConvertToInt32(ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.SMTPServerPort)));
            // the program takes its culture from the machine: a machine without a locale (LANG=C) has none with a region
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            // the host that appsettings.json names, which the sign-in cookie is set for
            ClientOptions.BaseAddress = new Uri("http://127.0.0.1");
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // the test server's requests come from no address: from this machine, as a client on it would
            builder.ConfigureServices(services => services.AddSingleton<IStartupFilter>(new CallerOnThisMachine()));
            // after the program's own settings files, so that it wins over connectionstring.json
            builder.ConfigureAppConfiguration((context, configuration) =>
                configuration.AddInMemoryCollection(new Dictionary<string, string> { { "ConnectionStrings:Foundations", "Data Source=" + databaseFile } }));
        }

        /// <summary>
        /// The program's answer to a request with the body (content as it is, else JSON) and the token given, as it comes (a file, say).
        /// </summary>
        public Task<HttpResponseMessage> Send(HttpMethod method, string path, object body = null, string token = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, path);
            if (body is HttpContent content)
                request.Content = content;
            else if (body != null)
                request.Content = JsonContent.Create(body);
            if (token != null)
                request.Headers.Add("hl-user-token", token);
            return CreateClient().SendAsync(request);
        }

        public async Task<JObject> Call(HttpMethod method, string path, object body = null, string token = null)
        {
            HttpResponseMessage response = await Send(method, path, body, token);
            string text = await response.Content.ReadAsStringAsync();
            JObject answer = text.StartsWith("{") ? JObject.Parse(text) : new JObject { ["text"] = text };
            answer["httpStatus"] = (int)response.StatusCode;
            return answer;
        }

        /// <summary>
        /// The password as the front end sends it: encrypted with the public key of the public settings.
        /// </summary>
        public async Task<string> Encrypt(string password)
        {
            JObject settings = await Call(HttpMethod.Get, "/API/v3/App/Settings/Public");
            using RSA rsa = RSA.Create();
            rsa.ImportFromPem((string)settings["data"]["PublicEncryptionKey"]);
            return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), RSAEncryptionPadding.Pkcs1));
        }

        public async Task<JObject> SignIn(string email, string password) =>
            await Call(HttpMethod.Post, "/API/v3/Account/SignIn", new { EmailAddress = email, Password = await Encrypt(password) });

        /// <summary>
        /// The last mail to the address (its quoted-printable or base64 text decoded), waiting a while for it to arrive.
        /// </summary>
        public string MailTo(string address)
        {
            for (int i = 0; i < 50; i++)
            {
                string mail = Directory.GetFiles(MailFolder).OrderBy(File.GetLastWriteTimeUtc).Select(File.ReadAllText)
                    .LastOrDefault(text => text.Contains("X-Envelope-To: <" + address + ">"));
                // a text with other than ASCII in it comes base64-encoded
                int body = mail?.IndexOf("\r\n\r\n") ?? -1;
                if (mail != null && mail.Contains("Content-Transfer-Encoding: base64"))
                    return mail.Substring(0, body) + Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(body).Trim()));
                if (mail != null)
                    return mail.Replace("=\r\n", "").Replace("=3D", "=");
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("No mail to " + address);
        }

        /// <summary>
        /// A form post's content, for the actions that take [FromForm].
        /// </summary>
        public static FormUrlEncodedContent Form(params (string Name, string Value)[] fields) =>
            new FormUrlEncodedContent(fields.Select(field => new KeyValuePair<string, string>(field.Name, field.Value)));

        /// <summary>
        /// An active user of the role (the User role by default) with the password, made through the business layer; its id.
        /// </summary>
        public int NewUser(string email, string password, string role = "User")
        {
            _ = Server;
            Response_UserRegister registered = new UserBL().Register(new Request_UserRegister
            {
                FirstName = "Test", LastName = email.Split('@')[0], EmailAddress = email, Password = password, ReenterPassword = password, AgreeTOS = true
            });
            ValtaTo.DataLayer.UserDAL.UpdateUser(registered.UserId, new Dictionary<string, object>
                { { "UserStatusId", (int)ValtaTo.Utilities.Helper.UserStatus.ACTIVE }, { "RoleId", ValtaTo.DataLayer.RoleDAL.GetRoleInfo(role) } });
            ValtaTo.DataLayer.UserDAL.ForgetCachedUser(registered.UserId);
            return registered.UserId;
        }

        private Task<string> adminToken;

        /// <summary>
        /// A sign-in token of the bootstrap user, with the password that appsettings.json gives it; signed in once, as a
        /// sign-in sets off the clean-up of the user's unsaved (preview) reports, which would take a report just made.
        /// </summary>
        public Task<string> AdminToken() => adminToken ??= SignInAdmin();

        private async Task<string> SignInAdmin() => (string)(await SignIn(UserBL.BootstrapUserEmail, "change-me-first"))["data"]["data"];
    }

    public class CallerOnThisMachine : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, nextStep) =>
            {
                context.Connection.RemoteIpAddress ??= IPAddress.Loopback;
                return nextStep(context);
            });
            next(app);
        };
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    [Collection("Site")]
    public class ProgramTests
    {
        private readonly Site site;

        public ProgramTests(Site site) => this.site = site;

        [Fact]
        public async Task TheProgramStarts_AndAnswersAPing()
        {
            JObject ping = await site.Call(HttpMethod.Get, "/API/v3/Utility/ping");
            Assert.Equal((200, "alive"), ((int)ping["httpStatus"], (string)ping["statusMessage"]));
            // the front end is served, the settings beside it are not
            Assert.Equal(HttpStatusCode.OK, (await site.Send(HttpMethod.Get, "/ux/index.html")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await site.Send(HttpMethod.Get, "/appsettings.json")).StatusCode);
        }
    }
}
