// Stand-in for Microsoft SQL Server, which can't run on these machines: a SQLite database file
// (Microsoft.EntityFrameworkCore.Sqlite) with the least T-SQL support that the program's SQL needs.
// It takes the SqlClient parameters that BaseDAL passes, registers the T-SQL functions the SQL calls and
// rewrites the few T-SQL forms that SQLite lacks. It runs no stored procedures and no T-SQL batches.
using System.Collections.Concurrent;
using System.Transactions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServerStandIn
{
    public static class StandIn
    {
        /// <summary>
        /// Where the stand-in keeps the stored procedures that the program creates; it does not run them.
        /// </summary>
        public const string ProceduresTable = "StandInProcedures";

        /// <summary>
        /// The parameters of the recorded procedures and functions, as INFORMATION_SCHEMA.PARAMETERS gives them.
        /// </summary>
        public const string ParametersTable = "StandInParameters";

        private static readonly ConcurrentDictionary<string, SqliteConnection> AmbientConnections = new ConcurrentDictionary<string, SqliteConnection>();

        public static void Use(DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            Transaction ambient = Transaction.Current;
            if (ambient == null)
                optionsBuilder.UseSqlite(connectionString);
            else
                optionsBuilder.UseSqlite(AmbientConnections.GetOrAdd(ambient.TransactionInformation.LocalIdentifier, key => Enlist(ambient, key, connectionString)));
            optionsBuilder.AddInterceptors(new StandInCommandInterceptor(), new StandInConnectionInterceptor())
                .ConfigureWarnings(warnings => warnings.Ignore(RelationalEventId.AmbientTransactionWarning));
        }

        /// <summary>
        /// SQL Server takes part in the caller's TransactionScope; here the scope gets one connection of its own,
        /// in a SQLite transaction that commits or rolls back with the scope.
        /// </summary>
        private static SqliteConnection Enlist(Transaction ambient, string key, string connectionString)
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            StandInConnectionInterceptor.Prepare(connection);
            Run(connection, "BEGIN IMMEDIATE");
            ambient.EnlistVolatile(new Enlistment(connection, key), EnlistmentOptions.None);
            return connection;
        }

        private static void Run(SqliteConnection connection, string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private class Enlistment : IEnlistmentNotification
        {
            private readonly SqliteConnection connection;
            private readonly string key;

            public Enlistment(SqliteConnection connection, string key)
            {
                this.connection = connection;
                this.key = key;
            }

            public void Prepare(PreparingEnlistment preparingEnlistment) => preparingEnlistment.Prepared();

            public void Commit(System.Transactions.Enlistment enlistment) => End("COMMIT", enlistment);

            public void Rollback(System.Transactions.Enlistment enlistment) => End("ROLLBACK", enlistment);

            public void InDoubt(System.Transactions.Enlistment enlistment) => End("ROLLBACK", enlistment);

            private void End(string sql, System.Transactions.Enlistment enlistment)
            {
                AmbientConnections.TryRemove(key, out _);
                Run(connection, sql);
                connection.Dispose();
                enlistment.Done();
            }
        }
    }
}
