// Stand-in for the EntityFrameworkCore.RawSQLExtensions package, which the registry does not serve.
// Only the members that Foundations calls: SqlQuery<T> and StoredProcedure<T> on DatabaseFacade.
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace EntityFrameworkCore.RawSQLExtensions.Extensions
{
    public static class DatabaseFacadeExtensions
    {
        /// <summary>
        /// A query with parameters, run on the context's own connection when it is enumerated or read.
        /// </summary>
        public static SqlRawQuery<T> SqlQuery<T>(this DatabaseFacade database, string sqlQuery, IEnumerable<DbParameter> parameters)
        {
            return new SqlRawQuery<T>(database, sqlQuery, parameters);
        }

        /// <summary>
        /// A stored procedure called by name, each parameter passed by its name.
        /// </summary>
        public static SqlRawQuery<T> StoredProcedure<T>(this DatabaseFacade database, string name, IEnumerable<DbParameter> parameters)
        {
            List<DbParameter> list = (parameters ?? Enumerable.Empty<DbParameter>()).ToList();
            string arguments = string.Join(", ", list.Select(p => "@" + p.ParameterName.TrimStart('@') + " = @" + p.ParameterName.TrimStart('@')));
            return new SqlRawQuery<T>(database, "EXEC " + name + " " + arguments, list);
        }
    }
}
