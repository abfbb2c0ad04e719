// Stand-in for Microsoft SQL Server (see StandIn.cs): the T-SQL forms that SQLite lacks, rewritten one by one.
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlRewrites
    {
        private static readonly (Regex Pattern, string Replacement)[] Rewrites =
        {
            (new Regex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+(NOT\s+NULL\s+)?PRIMARY\s+KEY", RegexOptions.IgnoreCase), "INTEGER PRIMARY KEY AUTOINCREMENT"),
            (new Regex(@"\bN?VARCHAR\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "TEXT"),
            (new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", RegexOptions.IgnoreCase), "last_insert_rowid()"),
            (new Regex(@"\bWITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase),
                "(SELECT name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE, 'dbo' AS TABLE_SCHEMA FROM sqlite_master WHERE type = 'table')"),
            (new Regex(@"\bINFORMATION_SCHEMA\.COLUMNS\b", RegexOptions.IgnoreCase),
                "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.type AS DATA_TYPE, 'dbo' AS TABLE_SCHEMA FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')"),
        };

        public static string Apply(string sql)
        {
            foreach (var (pattern, replacement) in Rewrites)
                sql = pattern.Replace(sql, replacement);
            return sql;
        }
    }
}
