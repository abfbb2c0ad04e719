using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using SqlServerStandIn;

namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// The platform's database: SQL Server on the connection string it is given, or SQL Server's stand-in
    /// when the connection string names a SQLite file (Data Source=&lt;file&gt;.db).
    /// </summary>
    public class FoundationsContext : DbContext
    {
        private static readonly Regex SqliteFile = new Regex(@"Data Source\s*=\s*[^;]+\.db\s*(;|$)", RegexOptions.IgnoreCase);
        private readonly string connectionString;

        public FoundationsContext(string connectionString)
        {
            this.connectionString = connectionString;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (SqliteFile.IsMatch(connectionString))
                StandIn.Use(optionsBuilder, connectionString);
            else
                optionsBuilder.UseSqlServer(connectionString);
        }
    }
}
