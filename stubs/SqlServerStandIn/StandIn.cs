// Stand-in for Microsoft SQL Server, which can't run on these machines: a SQLite database file
// (Microsoft.EntityFrameworkCore.Sqlite) with the least T-SQL support that the program's SQL needs.
// It takes the SqlClient parameters that BaseDAL passes, registers the T-SQL functions the SQL calls and
// rewrites the few T-SQL forms that SQLite lacks. It runs no stored procedures and no T-SQL batches.
using Microsoft.EntityFrameworkCore;

namespace SqlServerStandIn
{
    public static class StandIn
    {
        /// <summary>
        /// Where the stand-in keeps the stored procedures that the program creates; it does not run them.
        /// </summary>
        public const string ProceduresTable = "StandInProcedures";

        public static void Use(DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            optionsBuilder.UseSqlite(connectionString)
                .AddInterceptors(new StandInCommandInterceptor(), new StandInConnectionInterceptor());
        }
    }
}
