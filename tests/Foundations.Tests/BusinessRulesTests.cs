using Foundations.CommonPlatform.DataLayer;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// The business layer's rules for signing in, passwords and privileges, and its cloud storage through its stand-in,
    /// on a fresh stand-in database (mail: the program tests, which hold the SMTP port).
    /// </summary>
    public class BusinessRulesTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public BusinessRulesTests()
        {
            database.InitializeUsers();
        }

        public void Dispose() => database.Dispose();

        private static int RegisterActiveUser(string email, string password) => TestDatabase.RegisterActiveUser(email, password);

        private static string SignIn(string email, string password) =>
            UserBL.SignIn(new Request_UserSignIn { EmailAddress = email, Password = password }, "session").MessageResults.Select(m => m.Message).FirstOrDefault();

        [Fact]
        public void SignIn_NeedsTheRightPasswordAndAnActiveAccount_AndLocksAfterFailedTries()
        {
            Response_UserRegister waiting = new UserBL().Register(new Request_UserRegister { FirstName = "Bo", LastName = "B", EmailAddress = "bo@example.org", Password = "longenough1", ReenterPassword = "longenough1", AgreeTOS = true });
            Assert.Equal(UserBL.ERR_ACCOUNT_NOT_ACTIVE, SignIn("bo@example.org", "longenough1"));
            Assert.Equal(MessageStatus.StatusType.Failure, new UserBL().Register(new Request_UserRegister { FirstName = "Bo", LastName = "B", EmailAddress = "bo@example.org", Password = "longenough1", ReenterPassword = "longenough1", AgreeTOS = true }).OperationStatus);

            int userId = RegisterActiveUser("ada@example.org", "correct-horse");
            var signedIn = UserBL.SignIn(new Request_UserSignIn { EmailAddress = "ada@example.org", Password = "correct-horse" }, "s1");
            Assert.Equal((MessageStatus.StatusType.Success, userId), (signedIn.Status.OperationStatus, signedIn.Userid));
            Assert.Equal(UserBL.ERR_SIGNIN_FAILED, SignIn("ada@example.org", "wrong"));
            Assert.Equal(UserBL.ERR_SIGNIN_FAILED, SignIn("nobody@example.org", "correct-horse"));

            for (int i = 0; i < 4; i++)
                SignIn("ada@example.org", "wrong");
            Assert.Equal(UserBL.ERR_ACCOUNT_LOCKED, SignIn("ada@example.org", "correct-horse"));
        }

        [Fact]
        public void APasswordChange_NeedsTheCurrentPasswordAndAMatchingLongEnoughNewOne()
        {
            int userId = RegisterActiveUser("ada@example.org", "correct-horse");
            DTO_User user = UserBL.GetUserById(userId);

            DTO_GeneralPassoword wrongOld = UserBL.UpdateUserPassword(new DTO_GeneralPassoword { oldPassword = "guess", newPassword = "battery-staple", ReenterPassword = "battery-staple" }, user);
            Assert.Contains(wrongOld.MessageResults, m => m.Message == UserBL.ERR_OLD_PASSWORD_WRONG);
            DTO_GeneralPassoword tooShort = UserBL.UpdateUserPassword(new DTO_GeneralPassoword { oldPassword = "correct-horse", newPassword = "short", ReenterPassword = "short" }, user);
            Assert.Contains(tooShort.MessageResults, m => m.Message == UserBL.ERR_PASSWORD_TOO_SHORT);
            Assert.Equal(UserBL.ERR_SIGNIN_FAILED, SignIn("ada@example.org", "battery-staple"));

            UserBL.UpdateUserPassword(new DTO_GeneralPassoword { oldPassword = "correct-horse", newPassword = "battery-staple", ReenterPassword = "battery-staple" }, user);
            Assert.Equal(MessageStatus.StatusType.Success, UserBL.SignIn(new Request_UserSignIn { EmailAddress = "ada@example.org", Password = "battery-staple" }, "s").Status.OperationStatus);
            Assert.Equal(MessageStatus.StatusType.Failure, UserBL.VerifyResetPassword(userId.ToString(), "1", Guid.NewGuid().ToString()).Status.OperationStatus);
        }

        [Fact]
        public void ARolesPrivileges_DecideWhatItsUsersMayDo_AndARestrictedOneCannotBeGiven()
        {
            int userId = RegisterActiveUser("ada@example.org", "correct-horse");
            int role = UserBL.GetUserById(userId).RoleId;
            DTO_User admin = new DTO_User { Id = 99, FirstName = "Admin" };
            Assert.False(UserBL.GetUserById(userId).IsFeatureAllowed(HLOperation.SHARE_DASHBOARD));

            Assert.True(RoleBL.UpdateRolePrivileges(new List<int> { (int)HLOperation.SHARE_DASHBOARD }, role, admin));
            Assert.True(UserBL.GetUserById(userId, false, false).IsFeatureAllowed(HLOperation.SHARE_DASHBOARD));

            RoleBL.DeleteRolePrivilege(role, (int)HLOperation.SHARE_DASHBOARD, admin);
            Assert.False(UserBL.GetUserById(userId, false, false).IsFeatureAllowed(HLOperation.SHARE_DASHBOARD));
            // a check for a specific privilege fails for a user without it, as any other check does
            Assert.Equal(MessageStatus.StatusType.Failed, UserOperationsBL.AssertContext(UserBL.GetUserById(userId, false, false), new List<HLOperation> { HLOperation.SHARE_DASHBOARD }, true));

            DTO_FeatureSecurity restricted = FeatureSecurityDAL.RuntimeSecurityList.Values.FirstOrDefault(f => f.Restricted);
            if (restricted != null)
                Assert.Throws<ValtaTo.Utilities.FoundationsException>(() => RoleBL.UpdateRolePrivileges(new List<int> { (int)restricted.SecEnum }, role, admin));
        }

        [Fact]
        public async Task AnObjectWrittenThroughAWSConnector_IsReadBackFromTheS3StandIn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "s3-" + Guid.NewGuid().ToString("N"));
            string url = S3StandIn.S3Server.Start(folder);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", url);
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_STS", url);
            TokenVendorDAL.Initialize();
            BaseDAL.Execute("INSERT INTO [Customers] ([CustomerGuid], [Name], [BucketName], [Crypto]) VALUES ('Self-Updater', 'Updater', 'foundations-objects', '')");
            BaseDAL.Execute("INSERT INTO [DataLoadListeners] ([Guid], [Name], [CustomerId]) VALUES ('Self-Updater', 'Updater', 1)");

            CloudConnector connector = CloudConnectorFactoryBL.getCloudConnector(new JObject { ["region"] = "us-east-1" });
            connector.obtainSessionCredentials("selfupdater");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "monthly report");
            // the upload is done when its task is
            await connector.uploadFile(file, "PDF/report.pdf");
            Assert.True(File.Exists(Path.Combine(folder, "foundations-objects", "PDF", "report.pdf")));

            string downloaded = await connector.downloadFile("PDF/report.pdf", Path.Combine(folder, "download") + Path.DirectorySeparatorChar);
            Assert.Equal("monthly report", File.ReadAllText(downloaded));
        }
    }
}
