using Foundations.CommonPlatform.DataLayer;
using Microsoft.Data.Sqlite;
using ValtaTo.DataLayer;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Foundations.Tests
{
    /// <summary>
    /// A fresh SQL Server stand-in database file that BaseDAL points at, deleted at the end of the test.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public string FileName { get; } = Path.Combine(Path.GetTempPath(), "foundations-test-" + Guid.NewGuid().ToString("N") + ".db");

        public TestDatabase()
        {
            BaseDAL.BaseDALInitialize(ConnectionString);
            // the data layer caches what it read from the database before; a fresh database starts with no users cached
            BaseDAL.Caches.Clear();
            for (int userId = 1; userId <= 100; userId++)
                ValtaTo.DataLayer.UserDAL.ForgetCachedUser(userId);
        }

        public string ConnectionString => "Data Source=" + FileName;

        /// <summary>
        /// The tables of users, roles, privileges, settings and audit.
        /// </summary>
        public void InitializeUsers()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            AppSettingDAL.Initialize();
            FeatureSecurityDAL.Initialize("test");
            RoleDAL.Initialize("test");
            ValtaTo.DataLayer.UserDAL.Initialize();
            UserPreferencesDAL.Initialize();
            AuditDAL.Initialize();
        }

        /// <summary>
        /// An active user registered with the password; its id.
        /// </summary>
        public static int RegisterActiveUser(string email, string password)
        {
            var registered = new ValtaTo.BusinessLayer.UserBL().Register(new ValtaTo.DataTransferObjects.Request_UserRegister
            {
                FirstName = "Ada", LastName = "Lovelace", EmailAddress = email, Password = password, ReenterPassword = password, AgreeTOS = true
            });
            ValtaTo.DataLayer.UserDAL.UpdateUser(registered.UserId, new Dictionary<string, object> { { "UserStatusId", (int)ValtaTo.Utilities.Helper.UserStatus.ACTIVE } });
            return registered.UserId;
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(FileName);
        }
    }
}
