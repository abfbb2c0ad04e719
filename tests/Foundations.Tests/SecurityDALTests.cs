using Foundations.CommonPlatform.DataLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// The data that sign-in, roles, audit and the token vendor rest on, on a fresh stand-in database.
    /// </summary>
    public class SecurityDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public SecurityDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            FeatureSecurityDAL.Initialize("test");
            RoleDAL.Initialize("test");
            UserDAL.Initialize();
        }

        public void Dispose() => database.Dispose();

        private static int CreateUser(string email)
        {
            return UserDAL.CreateUser(new DTO_User
            {
                FirstName = "Ada", LastName = "Lovelace", EmailAddress = email, RoleId = RoleDAL.GetRoleInfo("User"), UserStatusId = UserStatus.ACTIVE
            }, "hash", "salt");
        }

        [Fact]
        public void AUser_IsFoundByEmail_AndSignsInWithATokenUntilItIsDeletedOrExpires()
        {
            int userId = CreateUser("ada@example.org");
            DTO_User found = UserDAL.GetUserInfo_Email("ADA@example.org");
            Assert.Equal(userId, found.Id);
            Assert.Equal("Ada Lovelace", found.FullName);

            UserDAL.AddAuthToken("live", userId, "device", DateTime.Now.AddMinutes(5));
            UserDAL.AddAuthToken("old", userId, "device", DateTime.Now.AddMinutes(-5));
            Assert.Equal(userId, UserDAL.UseAuthToken("live", DateTime.Now.AddMinutes(60)));
            Assert.Equal(-1, UserDAL.UseAuthToken("old", DateTime.Now.AddMinutes(60)));

            Assert.Equal(1, UserDAL.UpdateLastSignedIn());
            Assert.NotNull(UserDAL.GetUserInfo(userId, false, false).LastSignInOn);

            Assert.Equal(1, UserDAL.DeleteExpiredAuthTokens());
            Assert.Equal(1, UserDAL.DeleteAuthToken("live", userId));
            Assert.Equal(-1, UserDAL.UseAuthToken("live", DateTime.Now.AddMinutes(60)));
        }

        [Fact]
        public void TheUsersToActFor_AreTheOthers_NotOfAHigherUserType()
        {
            int user = CreateUser("ada@example.org"), other = CreateUser("bob@example.org");
            int admin = UserDAL.CreateUser(new DTO_User { FirstName = "Sys", LastName = "Admin", EmailAddress = "sys@example.org", UserTypeNum = UserType.SYSADMIN, UserStatusId = UserStatus.ACTIVE }, "h", "s");
            Assert.Equal(new[] { other }, UserDashBoardDAL.GetFilteredUsers_Proxy("", (int)UserType.User, user).Select(u => u.id));
            Assert.Equal(new[] { user, other }, UserDashBoardDAL.GetFilteredUsers_Proxy("", (int)UserType.SYSADMIN, admin).Select(u => u.id).OrderBy(id => id));
        }

        [Fact]
        public void ARolesPrivilegesAndAttributes_AreAddedReadAndDeleted()
        {
            BaseDAL.Execute(@"CREATE TABLE [MetaDataSSOMap] ([_internalkey] INT IDENTITY(1,1) NOT NULL, [Role] VARCHAR(48) NOT NULL, [MetadataId] INT NOT NULL,
                              [RoleId] INT NOT NULL, [val_ClaimString] VARCHAR(48), [ImplicitFilter] BIT NULL)");
            int roleId = RoleDAL.GetRoleInfo("poweruser");
            var dashboards = new RoleDashBoardDAL();

            RoleDAL.AddPrivilege_Role(roleId, FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.Admin));
            RoleDAL.AddPrivilege_Role(roleId, FeatureSecurityDAL.GetFeatureSecurityObject(HLOperation.Admin));
            RoleDAL.AddAttribute_Role(72, roleId, true);
            Assert.Equal(HLOperation.Admin, Assert.Single(RoleDAL.GetRolePrivileges(roleId)).SecEnum);
            Assert.Equal(new[] { roleId }, RoleDAL.getRoleIDsByPrivilege(HLOperation.Admin));
            DTO_RoleAttribute attribute = Assert.Single(RoleDAL.GetRoleAttributes(roleId));
            Assert.Equal(72, attribute.MetaDataId);
            Assert.True(attribute.ImplicitFilter);

            Assert.Equal(1, dashboards.DeleteRolePrivilege(roleId, (int)HLOperation.Admin));
            Assert.Equal(1, dashboards.DeleteRoleAttribute(roleId, 72));
            Assert.Empty(RoleDAL.GetRolePrivileges(roleId));
            Assert.Empty(RoleDAL.GetRoleAttributes(roleId));
        }

        [Fact]
        public void AuditEntries_AreListedByUserAndWords_AndOldActivityIsCleanedUp()
        {
            AuditDAL.Initialize();
            AuditDAL.AddAudit(new DTO_Audit { UserId = 7, AuditType = AuditType.SignIn, AuditMessage = "Signed in: ada" });
            AuditDAL.AddAudit(new DTO_Audit { UserId = 7, AuditType = AuditType.Logout, AuditMessage = "Signed out: ada" });
            AuditDAL.AddAudit(new DTO_Audit { UserId = 8, AuditType = AuditType.SignIn, AuditMessage = "Signed in: bob" });

            List<DTO_AuditDetails> ada = new AuditDAL().GetAuditData(new DTO_AuditFilter { AuditUser = 7, AuditMessage = "in:" });
            List<DTO_AuditDetails> secondPage = new AuditDAL().GetAuditData(new DTO_AuditFilter { PageNumber = 2, PageSize = 2 });
            Assert.Equal("SignIn", Assert.Single(ada).AuditType);
            Assert.Equal("Signed in: ada", Assert.Single(secondPage).AuditMessage);

            AuditDAL.AddActivity(new List<DTO_ActivityAudit>
            {
                new DTO_ActivityAudit { UserId = 7, ActivityType = ActivityType.AUDIT_TRAIL, ActivityMessage = "old", AuditedOn = DateTime.Now.AddDays(-40) },
                new DTO_ActivityAudit { UserId = 7, ActivityType = ActivityType.AUDIT_TRAIL, ActivityMessage = "new" }
            }, "1.0");
            Assert.True(AuditDAL.CleanupActivityLogsTable(30));
            Assert.Equal(new[] { "new" }, BaseDAL.Query<string>("SELECT [ActivityMessage] FROM [Activity]"));
        }

        [Fact]
        public void ATemporaryToken_IsVendedToAKnownListenerOnly_AndRemovedOnceExpired()
        {
            TokenVendorDAL.Initialize();
            BaseDAL.Execute("INSERT INTO [Customers] ([CustomerGuid], [Name], [BucketName], [Crypto]) VALUES ('c-1', 'Clinic', 'clinic-bucket', 'key')");
            BaseDAL.Execute("INSERT INTO [DataLoadListeners] ([Guid], [Name], [CustomerId]) VALUES ('0a1b2c3d-0000-4000-8000-000000000001', 'Lab', 1)");

            DTO_TemporaryTokenInfo token = TokenVendorDAL.getTemporaryToken(new DTO_HLClientInfo { CustomerGuid = "c-1", ListenerGuid = "0a1b2c3d-0000-4000-8000-000000000001" });
            DTO_TemporaryTokenInfo unknown = TokenVendorDAL.getTemporaryToken(new DTO_HLClientInfo { CustomerGuid = "c-1", ListenerGuid = "other" });
            Assert.Equal(1, token.statuscode);
            Assert.Equal("clinic-bucket", token.bucket);
            Assert.Equal("0a1b2c3d000040008000000000000001", token.username);
            Assert.Equal(0, unknown.statuscode);

            Assert.True(TokenVendorDAL.Cleanup());
            Assert.Equal(1, BaseDAL.Query<int>("SELECT COUNT(*) FROM [TemporaryTokens]").Single());
            BaseDAL.Execute("UPDATE [TemporaryTokens] SET [ExpiresOn] = @past", new Dictionary<string, object> { { "past", DateTime.Now.AddMinutes(-1) } });
            TokenVendorDAL.Cleanup();
            Assert.Equal(0, BaseDAL.Query<int>("SELECT COUNT(*) FROM [TemporaryTokens]").Single());
        }

        [Fact]
        public void ADevice_IsDeregisteredOnlyFromTheUserItIsRegisteredTo()
        {
            DeviceDAL.Initialize();
            ValtaTo.BusinessLayer.DeviceBL.RegisterDevice(new DTO_Device { DeviceId = "phone-1", UserId = 3, Name = "Phone" });

            Assert.False(ValtaTo.BusinessLayer.DeviceBL.DeregisterDevice("phone-1", 4));
            Assert.True(ValtaTo.BusinessLayer.DeviceBL.DeregisterDevice("phone-1", 3));
            Assert.Null(ValtaTo.BusinessLayer.DeviceBL.GetDeviceByDeviceId("phone-1"));
        }

        [Fact]
        public void TheFavouriteWorkspace_SetUnderOneName_IsReadUnderAnother_AndHelpShowsOnce()
        {
            UserPreferencesDAL.Initialize();
            UserPreferencesDAL.SetUserPreference(3, UserPreference.FAV_Workspace, "sales");

            Assert.Equal("sales", UserPreferencesDAL.GetPreference(3, UserPreference.UI_WORKSPACE_WORKSPACENAME));
            Assert.Equal("sales", UserPreferencesDAL.GetUserPreferenceObject(3).UserFavWorkspace);
            Assert.Equal(-1, UserPreferencesDAL.GetUserPreferenceObject(4).CurrentDashBoardId);
            Assert.True(UserPreferencesDAL.GetAndClearShowHelp(3));
            Assert.False(UserPreferencesDAL.GetAndClearShowHelp(3));
        }
    }
}
