/*
 * Gives access to database metadata and dimension data. Initialize stores a default connection
 * string and hands it to UtilityDAL, so it must run before the other members. Until then, the
 * fallback in GetAllStoredProcedures and the list from GetAllDatabases have no connection string
 * to use. Most other methods pass their arguments straight to UtilityDAL.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    public class UtilityBL
    {
        public const string ERR_DATABASE_NOT_FOUND = "ERR DATABASE NOT FOUND";

        /// <summary>
        /// Maps error codes to user-facing hint text. The not-found database code currently has the
        /// only entry.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>()
        {
            { ERR_DATABASE_NOT_FOUND, "No Databases found."}
        };

        private static string defaultDatabase = null;

        public static void Initialize(string defaultDatabase)
        {
            UtilityBL.defaultDatabase = defaultDatabase;
            UtilityDAL.Initialize(defaultDatabase);
        }

        public static Dictionary<string, string> getDimDictionary(string dimension, string column, string orderBy = "")
        {
            Dictionary<string, string> _rp = UtilityDAL.getDimDictionary(dimension, column, orderBy);

            return _rp;
        }

        public static List<string> GetAllStoredProcedures(string connectionString)
        {
            // When the argument is empty, the default connection string from Initialize is used
            // instead.
            connectionString = connectionString.IsNullOrEmpty() ? defaultDatabase : connectionString;

            List<string> sprocs = UtilityDAL.GetAllStoredProcedures(connectionString);
            return sprocs;
        }


        public static List<DTO_UtilityDatabase> GetAllDatabases()
        {
            List<DTO_UtilityDatabase> databaseList = new List<DTO_UtilityDatabase>();
            // the program's connection string (connectionstring.json), which Initialize was given
            List<string> connStrings = new List<string> { defaultDatabase };

            // Produces at most one entry per connection string. If a string has neither key, it is
            // left out of the result.
            foreach (string cString in connStrings)
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = cString;
                // DbConnectionStringBuilder matches keys without regard to case. The catalog check
                // runs on the builder's normalized text, and the indexer reads the value. For
                // example, "Data Source=srv;Initial Catalog=Sales" gives the name "Sales".
                if(builder.ConnectionString.ToLower().Contains("initial catalog"))
                    databaseList.Add(new DTO_UtilityDatabase { Name = Helper.ConvertToString(builder["Initial Catalog"]), ConnectionString = cString });
                else if (builder.ContainsKey("Data Source"))   // the stand-in's database file
                    databaseList.Add(new DTO_UtilityDatabase { Name = Helper.ConvertToString(builder["Data Source"]), ConnectionString = cString });
            }
            return databaseList;
        }

        public static List<string> GetAllTables()
        {
            List<string> tables = UtilityDAL.GetAllTables();
            return tables;
        }

        /// <summary>
        /// Loads the rows of a dimension table as objects of type T. The order, filter and alias
        /// arguments are passed through unchanged. T must have a parameterless constructor.
        /// </summary>
        public static List<T> GetDimensionAsObjectList<T>(string dimTable, string orderBy = "", string SQLFilter = "", string aliasName = "")
            where T : new()
        {
            return UtilityDAL.GetDimensionAsObjectList<T>(dimTable, orderBy, SQLFilter, aliasName);
        }





    }
}
