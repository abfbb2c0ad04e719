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
            connectionString = connectionString.IsNullOrEmpty() ? defaultDatabase : connectionString;

            List<string> sprocs = UtilityDAL.GetAllStoredProcedures(connectionString);
            return sprocs;
        }


        public static List<DTO_UtilityDatabase> GetAllDatabases()
        {
            List<DTO_UtilityDatabase> databaseList = new List<DTO_UtilityDatabase>();
            List<ConnectionStringSettings> connStrings = System.Configuration.ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>().ToList();

            foreach (ConnectionStringSettings cString in connStrings)
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = cString.ConnectionString;
                if(builder.ConnectionString.ToLower().Contains("initial catalog"))
                    databaseList.Add(new DTO_UtilityDatabase { Name = Helper.ConvertToString(builder["Initial Catalog"]), ConnectionString = cString.ConnectionString });
            }
            return databaseList;
        }

        public static List<string> GetAllTables()
        {
            List<string> tables = UtilityDAL.GetAllTables();
            return tables;
        }

        public static List<T> GetDimensionAsObjectList<T>(string dimTable, string orderBy = "", string SQLFilter = "", string aliasName = "")
            where T : new()
        {
            return UtilityDAL.GetDimensionAsObjectList<T>(dimTable, orderBy, SQLFilter, aliasName);
        }





    }
}
