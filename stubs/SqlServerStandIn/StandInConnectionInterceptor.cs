// Stand-in for Microsoft SQL Server (see StandIn.cs): registers, on each SQLite connection it opens,
// the T-SQL functions that the program's SQL calls.
using System;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServerStandIn
{
    public class StandInConnectionInterceptor : DbConnectionInterceptor
    {
        public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
        {
            if (connection is SqliteConnection sqlite)
                Prepare(sqlite);
        }

        public override System.Threading.Tasks.Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, System.Threading.CancellationToken cancellationToken = default)
        {
            ConnectionOpened(connection, eventData);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public static void Prepare(SqliteConnection connection)
        {
            RegisterFunctions(connection);
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "CREATE TABLE IF NOT EXISTS [" + StandIn.ProceduresTable + "] ([Name] TEXT PRIMARY KEY, [Definition] TEXT); "
                    + "CREATE TABLE IF NOT EXISTS [" + StandIn.ParametersTable + "] ([SPECIFIC_NAME] TEXT, [PARAMETER_NAME] TEXT, [DATA_TYPE] TEXT, [ORDINAL_POSITION] INT, [PARAMETER_MODE] TEXT)";
                command.ExecuteNonQuery();
            }
        }

        private static void RegisterFunctions(SqliteConnection connection)
        {
            connection.CreateCollation("BINARY", (x, y) => string.Compare(x, y, StringComparison.OrdinalIgnoreCase));
            connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF"));
            connection.CreateFunction("NEWID", () => Guid.NewGuid().ToString());
            connection.CreateFunction("LEN", (string text) => text?.TrimEnd().Length);
            // CHARINDEX(find, text): the 1-based position of find in text, 0 when it is not there; case-blind, as the collation
            connection.CreateFunction("CHARINDEX", (string find, string text) =>
                find == null || text == null ? (int?)null : text.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
            // PARSENAME('server.database.schema.object', n): the n-th part from the right
            connection.CreateFunction("PARSENAME", (string name, int part) =>
            {
                string[] parts = name?.Split('.');
                return parts == null || part < 1 || part > parts.Length ? null : parts[parts.Length - part].Trim('[', ']');
            });
        }
    }
}
