using Foundations.CommonPlatform.DataLayer;
using Microsoft.Data.Sqlite;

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

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(FileName);
        }
    }
}
