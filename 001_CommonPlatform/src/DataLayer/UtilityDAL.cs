using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// What the database holds (its tables and stored procedures) and the rows of dimension tables.
    /// </summary>
    public class UtilityDAL : BaseDAL
    {
        private static string defaultDatabase;

        public static void Initialize(string database)
        {
            defaultDatabase = database;
        }

        /// <summary>
        /// A dimension's rows as key (its table's primary key, else _key) to the column given.
        /// </summary>
        public static Dictionary<string, string> getDimDictionary(string dimension, string column, string orderBy = "")
        {
            string key = Query<string>("SELECT [PrimaryKeyName] FROM [MetaDataTable] WHERE [TableName] = @table", new Dictionary<string, object> { { "table", dimension } })
                .FirstOrDefault() ?? "_key";
            var dictionary = new Dictionary<string, string>();
            foreach (DataRow row in Helper.GetDataSetRows(Query("SELECT [" + key + "] AS DimKey, [" + column + "] AS DimValue FROM [" + dimension + "]"
                                                                + (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy))))
                dictionary[Helper.ConvertToString(row["DimKey"])] = Helper.ConvertToString(row["DimValue"]);
            return dictionary;
        }

        /// <summary>
        /// The stored procedures of the database that the connection string names (the program's own when it is empty).
        /// </summary>
        public static List<string> GetAllStoredProcedures(string connectionString)
        {
            using (var context = new FoundationsContext(string.IsNullOrEmpty(connectionString) ? defaultDatabase : connectionString))
                return Query<string>(context, "SELECT ROUTINE_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'PROCEDURE' ORDER BY ROUTINE_NAME");
        }

        public static List<string> GetAllTables()
        {
            return Query<string>("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME");
        }

        /// <summary>
        /// A dimension table's rows as objects, narrowed by a SQL condition and ordered as asked.
        /// </summary>
        public static List<T> GetDimensionAsObjectList<T>(string dimTable, string orderBy = "", string SQLFilter = "", string aliasName = "") where T : new()
        {
            return Query<T>("SELECT * FROM [" + dimTable + "] " + aliasName
                            + (string.IsNullOrEmpty(SQLFilter) ? "" : " WHERE " + SQLFilter)
                            + (string.IsNullOrEmpty(orderBy) ? "" : " ORDER BY " + orderBy));
        }
    }
}
