using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// Schema upkeep at start-up: creates tables and columns when they don't exist, and the existence checks
    /// that decide it (SQL Server's INFORMATION_SCHEMA and sys views).
    /// </summary>
    public class SchemaInitHelper : BaseDAL
    {
        public static bool check_table_exist(string tableName)
        {
            return Query<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName",
                new Dictionary<string, object> { { "tableName", tableName } }).Single() > 0;
        }

        /// <summary>
        /// Creates the table with the DDL when it doesn't exist; true when it existed already.
        /// </summary>
        public static bool check_create_table(string tableName, string createTableDDL)
        {
            if (check_table_exist(tableName))
                return true;
            runsql(createTableDDL);
            return false;
        }

        /// <summary>
        /// A column of a table, in this database or in the one named.
        /// </summary>
        public static bool check_column_exist(string tableName, string columnName, string databaseName = null)
        {
            string columns = string.IsNullOrEmpty(databaseName) ? "INFORMATION_SCHEMA.COLUMNS" : "[" + databaseName.Replace("]", "]]") + "].INFORMATION_SCHEMA.COLUMNS";
            return Query<int>("SELECT COUNT(*) FROM " + columns + " WHERE TABLE_NAME = @tableName AND COLUMN_NAME = @columnName",
                new Dictionary<string, object> { { "tableName", tableName }, { "columnName", columnName } }).Single() > 0;
        }

        /// <summary>
        /// Runs the statement that adds the column when the table lacks it; true when it added it.
        /// </summary>
        public static bool check_add_column(string tableName, string columnName, string addColumnSql)
        {
            if (check_column_exist(tableName, columnName))
                return false;
            runsql(addColumnSql);
            return true;
        }

        /// <summary>
        /// Runs the statement that drops the column when the table has it; true when it dropped it.
        /// </summary>
        public static bool check_Delete_column(string tableName, string columnName, string dropColumnSql)
        {
            if (!check_column_exist(tableName, columnName))
                return false;
            runsql(dropColumnSql);
            return true;
        }

        public static bool check_row_exist(string tableName, string columnName, string value)
        {
            return Query<int>("SELECT COUNT(*) FROM [" + tableName.Replace("]", "]]") + "] WHERE [" + columnName.Replace("]", "]]") + "] = @value",
                new Dictionary<string, object> { { "value", value } }).Single() > 0;
        }

        /// <summary>
        /// Runs the insert when no row of the table has the value in the column; true when it inserted.
        /// </summary>
        public static bool check_insert_row_exist(string tableName, string columnName, string value, string insertSql, Dictionary<string, object> sqlParams = null)
        {
            if (check_row_exist(tableName, columnName, value))
                return false;
            Execute(insertSql, sqlParams, 0);
            return true;
        }

        /// <summary>
        /// The names of the default and check constraints on a column.
        /// </summary>
        public static List<string> check_userdefined_constraint_exists(string tableName, string columnName)
        {
            return Query<string>(@"SELECT dc.name FROM sys.default_constraints dc
                                   INNER JOIN sys.columns c ON c.object_id = dc.parent_object_id AND c.column_id = dc.parent_column_id
                                   WHERE dc.parent_object_id = OBJECT_ID(@tableName) AND c.name = @columnName",
                new Dictionary<string, object> { { "tableName", tableName }, { "columnName", columnName } });
        }

        public static bool check_sub_procedure_exist(string procedureName)
        {
            return Query<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = @procedureName",
                new Dictionary<string, object> { { "procedureName", procedureName } }).Single() > 0;
        }

        public static int runsql(string sql)
        {
            return Execute(sql, null, 0);
        }

        /// <summary>
        /// The first column of the first row as a number; 0 when the query gives none.
        /// </summary>
        public static int runsql_returnValue(string sql)
        {
            DataSet result = Query(sql);
            if (result.Tables.Count == 0 || result.Tables[0].Rows.Count == 0)
                return 0;
            return Helper.ConvertToInt32(result.Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// The table's columns, one "name type" line each, in column order.
        /// </summary>
        public static string GetTableStructure(string tableName)
        {
            List<string> columns = Query<string>("SELECT CONCAT(COLUMN_NAME, ' ', DATA_TYPE) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName ORDER BY ORDINAL_POSITION",
                new Dictionary<string, object> { { "tableName", tableName } });
            return string.Concat(columns.Select(c => c + "\r\n"));
        }

        public static void DropTable(string tableName)
        {
            runsql("DROP TABLE [" + tableName.Replace("]", "]]") + "]");
        }
    }
}
