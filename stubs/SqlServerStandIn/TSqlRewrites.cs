// Stand-in for Microsoft SQL Server (see StandIn.cs): the T-SQL forms that SQLite lacks, rewritten one by one.
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlRewrites
    {
        private static readonly (Regex Pattern, string Replacement)[] Rewrites =
        {
            (new Regex(@"\bSET\s+(ANSI_NULLS|QUOTED_IDENTIFIER|ANSI_PADDING)\s+ON\b", RegexOptions.IgnoreCase), ""),
            // SQLite's column types are only affinities: changing one is nothing to do
            (new Regex(@"^\s*ALTER\s+TABLE\s+\S+\s+ALTER\s+COLUMN\s[^;]*;?\s*$", RegexOptions.IgnoreCase), "SELECT 0 WHERE 0"),
            (new Regex(@"\bWITH\s*\(\s*(PAD_INDEX|FILLFACTOR)[^)]*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bON\s+\[PRIMARY\]", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\b(NON)?CLUSTERED\b", RegexOptions.IgnoreCase), ""),
            // CONVERT(varchar(n), value) is the value as text: ('' || value), the CONVERT's own parenthesis closing it
            (new Regex(@"\bCONVERT\s*\(\s*N?VARCHAR\s*(\(\s*(MAX|\d+)\s*\))?\s*,", RegexOptions.IgnoreCase), "('' || "),
            (new Regex(@"\bN?VARCHAR\s*\(\s*MAX\s*\)", RegexOptions.IgnoreCase), "TEXT"),
            (new Regex(@"(?<![\w'])N'"), "'"),
            (new Regex(@"\bINSERT\s+(?!INTO\b)(?=[\[\w])", RegexOptions.IgnoreCase), "INSERT INTO "),
            // T-SQL runs statements that follow each other without a semicolon
            (new Regex(@"\)(\s*)(?=INSERT\b)", RegexOptions.IgnoreCase), ");$1"),
            // ISNULL is an operator keyword in SQLite; IFNULL is its ISNULL(value, replacement)
            (new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase), "IFNULL("),
            // a derived table of VALUES with its column named, (VALUES (a), (b)) AS T(i): SQLite names that column column1
            (new Regex(@"\(\s*VALUES\s+((?:[^()]|(?<open>\()|(?<-open>\)))*(?(open)(?!)))\)\s*AS\s+(\w+)\s*\(\s*(\w+)\s*\)", RegexOptions.IgnoreCase),
                "(SELECT column1 AS $3 FROM (VALUES $1)) AS $2"),
            (new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", RegexOptions.IgnoreCase), "last_insert_rowid()"),
            (new Regex(@"\bWITH\s*\(\s*NOLOCK\s*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\[?\bdbo\b\]?\.", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bOFFSET\s+(@?\w+)\s+ROWS\s+FETCH\s+NEXT\s+(@?\w+)\s+ROWS\s+ONLY\b", RegexOptions.IgnoreCase), "LIMIT $2 OFFSET $1"),
            // a column's default stands for its default constraint, named as SQL Server names one it makes
            (new Regex(@"\bsys\.default_constraints\b", RegexOptions.IgnoreCase),
                "(SELECT 'DF_' || m.name || '_' || p.name AS name, m.name AS parent_object_id, p.cid + 1 AS parent_column_id "
                + "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.dflt_value IS NOT NULL)"),
            (new Regex(@"\bsys\.columns\b", RegexOptions.IgnoreCase),
                "(SELECT m.name AS object_id, p.cid + 1 AS column_id, p.name AS name FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')"),
            // an object's id is its name here
            (new Regex(@"\bOBJECT_ID\s*\(\s*([^(),]+?)\s*(,\s*'\w+'\s*)?\)", RegexOptions.IgnoreCase),
                "(SELECT name FROM sqlite_master WHERE name = replace(replace(replace($1, '[', ''), ']', ''), 'dbo.', ''))"),
            (new Regex(@"\bsys\.databases\b", RegexOptions.IgnoreCase), "pragma_database_list"),
            // the database's own tables (SQLite's and the stand-in's aside)
            (new Regex(@"\bsys\.tables\b", RegexOptions.IgnoreCase),
                "(SELECT name, name AS object_id FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name NOT LIKE 'StandIn%')"),
            (new Regex(@"\bSysObjects\b", RegexOptions.IgnoreCase),
                "(SELECT name, name AS id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS xtype FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite%' AND name NOT LIKE 'StandIn%')"),
            // no synonyms here: every table is in this database
            (new Regex(@"\bsys\.synonyms\b", RegexOptions.IgnoreCase), "(SELECT NULL AS name, NULL AS base_object_name WHERE 0)"),
            // a name whose database part is empty (".INFORMATION_SCHEMA.COLUMNS") is in this database
            (new Regex(@"(?<=\s)\.(?=INFORMATION_SCHEMA\.)", RegexOptions.IgnoreCase), ""),
            // a table's primary key is its constraint PK_<table>
            (new Regex(@"\bINFORMATION_SCHEMA\.TABLE_CONSTRAINTS\b", RegexOptions.IgnoreCase),
                "(SELECT 'PK_' || m.name AS CONSTRAINT_NAME, m.name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, 'PRIMARY KEY' AS CONSTRAINT_TYPE "
                + "FROM sqlite_master m WHERE m.type = 'table' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.pk > 0))"),
            (new Regex(@"\bINFORMATION_SCHEMA\.CONSTRAINT_COLUMN_USAGE\b", RegexOptions.IgnoreCase),
                "(SELECT 'PK_' || m.name AS CONSTRAINT_NAME, m.name AS TABLE_NAME, 'dbo' AS TABLE_SCHEMA, p.name AS COLUMN_NAME "
                + "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND p.pk > 0)"),
            (new Regex(@"\bINFORMATION_SCHEMA\.PARAMETERS\b", RegexOptions.IgnoreCase), "[" + StandIn.ParametersTable + "]"),
            (new Regex(@"\bINFORMATION_SCHEMA\.ROUTINES\b", RegexOptions.IgnoreCase),
                "(SELECT [Name] AS ROUTINE_NAME, 'PROCEDURE' AS ROUTINE_TYPE FROM [" + StandIn.ProceduresTable + "])"),
            (new Regex(@"\bINFORMATION_SCHEMA\.TABLES\b", RegexOptions.IgnoreCase),
                "(SELECT name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE, 'dbo' AS TABLE_SCHEMA FROM sqlite_master WHERE type IN ('table', 'view'))"),
            (new Regex(@"\bINFORMATION_SCHEMA\.COLUMNS\b", RegexOptions.IgnoreCase),
                "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, 'dbo' AS TABLE_SCHEMA, "
                + "CASE WHEN p.\"notnull\" = 1 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, p.dflt_value AS COLUMN_DEFAULT, "
                + "replace(lower(replace(replace(CASE WHEN instr(p.type, '(') > 0 THEN substr(p.type, 1, instr(p.type, '(') - 1) ELSE p.type END, '[', ''), ']', '')), 'integer', 'int') AS DATA_TYPE "
                + "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')"),
        };

        // UPDATE alias SET alias.col = … FROM table alias WHERE … (one table) → UPDATE table AS alias SET col = … WHERE …
        private static readonly Regex UpdateFromAlias = new Regex(
            @"^\s*UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+\[?(\w+)\]?\s+(?:AS\s+)?\1\s+(WHERE\s.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // An IDENTITY column becomes SQLite's INTEGER PRIMARY KEY AUTOINCREMENT; a table primary key that names
        // other columns as well stays as a UNIQUE constraint.
        private static readonly Regex IdentityColumn = new Regex(
            @"(\[?\w+\]?)\s*\[?int\]?\s*IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s*NOT\s+NULL)?(\s*PRIMARY\s+KEY)?", RegexOptions.IgnoreCase);
        private static readonly Regex TablePrimaryKey = new Regex(
            @",?\s*CONSTRAINT\s+\[?\w+\]?\s+PRIMARY\s+KEY\s*\(([^)]*)\)", RegexOptions.IgnoreCase);

        // CREATE [OR ALTER] PROCEDURE or FUNCTION is recorded (so the catalog finds it), not run: procedures don't run here;
        // its parameters (up to a function's RETURNS or the AS that begins the body) are recorded for INFORMATION_SCHEMA.PARAMETERS
        private static readonly Regex CreateProcedure = new Regex(
            @"^\s*CREATE\s+(OR\s+ALTER\s+)?(PROC(EDURE)?|FUNCTION)\s+(\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\b(RETURNS|AS)\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Parameter = new Regex(@"(@\w+)\s+\[?(\w+)\]?[^,@]*?(\bOUT(PUT)?\b)?\s*(?=,|\)|$)", RegexOptions.IgnoreCase);

        public static string Apply(string sql)
        {
            Match procedure = CreateProcedure.Match(sql);
            if (procedure.Success)
            {
                string name = procedure.Groups[5].Value;
                return "INSERT OR REPLACE INTO [" + StandIn.ProceduresTable + "] ([Name], [Definition]) VALUES ('" + name + "', '" + sql.Replace("'", "''") + "'); "
                    + "DELETE FROM [" + StandIn.ParametersTable + "] WHERE [SPECIFIC_NAME] = '" + name + "'; "
                    + string.Concat(Parameter.Matches(procedure.Groups[6].Value).Select((p, i) => "INSERT INTO [" + StandIn.ParametersTable + "] VALUES ('" + name + "', '"
                        + p.Groups[1].Value + "', '" + p.Groups[2].Value.ToLowerInvariant() + "', " + (i + 1) + ", '" + (p.Groups[3].Success ? "INOUT" : "IN") + "'); "));
            }
            Match update = UpdateFromAlias.Match(sql);
            if (update.Success)
            {
                string alias = update.Groups[1].Value;
                string assignments = Regex.Replace(update.Groups[2].Value, @"\b" + alias + @"\.", "", RegexOptions.IgnoreCase);
                sql = "UPDATE [" + update.Groups[3].Value + "] AS " + alias + " SET " + assignments + " " + update.Groups[4].Value;
            }
            foreach (var (pattern, replacement) in Rewrites)
                sql = pattern.Replace(sql, replacement);
            Match identity = IdentityColumn.Match(sql);
            if (identity.Success && Regex.IsMatch(sql, @"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                string column = identity.Groups[1].Value.Trim('[', ']');
                sql = sql.Substring(0, identity.Index) + "[" + column + "] INTEGER PRIMARY KEY AUTOINCREMENT" + sql.Substring(identity.Index + identity.Length);
                sql = TablePrimaryKey.Replace(sql, key =>
                    Regex.IsMatch(key.Groups[1].Value, @"^\s*\[?" + column + @"\]?\s*(ASC|DESC)?\s*$", RegexOptions.IgnoreCase) ? "" : ", UNIQUE (" + key.Groups[1].Value + ")");
            }
            return RewriteTop(sql);
        }

        private static readonly Regex Top = new Regex(@"\bSELECT\s+(DISTINCT\s+)?TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);

        /// <summary>
        /// SELECT [DISTINCT] TOP n … becomes SELECT [DISTINCT] … LIMIT n, the LIMIT closing that SELECT
        /// (at the parenthesis that encloses it, a semicolon, or the end).
        /// </summary>
        private static string RewriteTop(string sql)
        {
            Match top = Top.Match(sql);
            while (top.Success)
            {
                int depth = 0, end = top.Index + top.Length;
                for (; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'')
                        end = sql.IndexOf('\'', end + 1) < 0 ? sql.Length - 1 : sql.IndexOf('\'', end + 1);
                    else if (c == '(')
                        depth++;
                    else if (c == ')' && depth-- == 0)
                        break;
                    else if (c == ';' && depth == 0)
                        break;
                }
                string select = "SELECT " + top.Groups[1].Value;
                sql = sql.Substring(0, top.Index) + select + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " LIMIT " + top.Groups[2].Value + " " + sql.Substring(end);
                top = Top.Match(sql, top.Index + select.Length);
            }
            return sql;
        }
    }
}
