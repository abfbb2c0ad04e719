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
        }

        public string ConnectionString => "Data Source=" + FileName;

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(FileName);
        }
    }
}
