using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The data warehouse's dimension tables (locations, providers, …), read by their table names, and the app dimension
    /// tables that describe the editable ones.
    /// </summary>
    public class DimensionDAL : BaseDAL
    {
        public static void Initialize(string initContext)
        {
            AppDimensionDAL.Initialize(initContext);
        }

        /// <summary>
        /// The rows of the dimension's table (the dimension's name when no table is named), the alternate column as their friendly name.
        /// </summary>
        public static List<DTO_Dimension> GetDimension(string dimName, string dimTableName, string alternateColumnName = null)
        {
            return GetDimensionAsList<DTO_Dimension>(dimName, dimTableName, alternateColumnName);
        }

        public static List<T> GetDimensionAsList<T>(string dimName, string dimTableName, string alternateColumnName = null) where T : new()
        {
            return Query<T>("SELECT *" + (string.IsNullOrEmpty(alternateColumnName) ? "" : ", [" + alternateColumnName + "] AS FriendlyName")
                            + " FROM [" + (string.IsNullOrEmpty(dimTableName) ? dimName : dimTableName) + "]");
        }

        /// <summary>
        /// The attribute of the dimension's row whose lookup column holds the value; null when there is no such row.
        /// </summary>
        public static string GetAttributeValue(string dimName, string lookupColumn, string matchValue, string attributeName)
        {
            return Query<string>("SELECT [" + attributeName + "] FROM [" + dimName + "] WHERE [" + lookupColumn + "] = @value",
                new Dictionary<string, object> { { "value", matchValue } }).FirstOrDefault();
        }

        /// <summary>
        /// The dimension's table; null when there is no such table.
        /// </summary>
        public static DataTable GetDimensionDataTable(string dimName)
        {
            if (Query<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @name", new Dictionary<string, object> { { "name", dimName } }).First() == 0)
                return null;
            return Query("SELECT * FROM [" + dimName + "]").Tables[0];
        }

        /// <summary>
        /// The rows of the metadata's lookup table, narrowed by its filter.
        /// </summary>
        public static List<T> GetDimensionAsObjectList<T>(DTO_MetaData metaData)
        {
            return Query<T>("SELECT * FROM [" + metaData.SqlTableName1 + "] " + metaData.SqlAliasName1
                            + (string.IsNullOrEmpty(metaData.SqlFilter) ? "" : " WHERE " + metaData.SqlFilter));
        }
    }
}
