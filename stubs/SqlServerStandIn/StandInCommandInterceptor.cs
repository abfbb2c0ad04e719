// Stand-in for Microsoft SQL Server (see StandIn.cs): hands EF Core a command that takes SqlClient parameters
// and runs the T-SQL rewritten for SQLite.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SqlServerStandIn
{
    public class StandInCommandInterceptor : DbCommandInterceptor
    {
        public override DbCommand CommandCreated(CommandEndEventData eventData, DbCommand result)
        {
            return result is SqliteCommand command ? new StandInCommand(command) : result;
        }
    }
}
