using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EntityFrameworkCore.RawSQLExtensions.Extensions;

namespace Foundations.CommonPlatform.DataLayer
{
    /// <summary>
    /// The result sets of a stored procedure or raw query: "item0", "item1", … each a list of rows,
    /// a row being its column names and values (null for a database null).
    /// </summary>
    public class StoredProcResults : Dictionary<string, List<Dictionary<string, object>>>
    {
    }

    public static class SqlRawQueryExtensions
    {
        /// <summary>
        /// Every result set of the query as one table of the DataSet, in order.
        /// </summary>
        public static DataSet toDataSet<T>(this SqlRawQuery<T> query)
        {
            DataSet dataSet = new DataSet();
            foreach (DataTable table in query.ReadResultSets())
                dataSet.Tables.Add(table);
            return dataSet;
        }

        public static StoredProcResults toStoredProcResults<T>(this SqlRawQuery<T> query)
        {
            StoredProcResults results = new StoredProcResults();
            List<DataTable> tables = query.ReadResultSets();
            for (int i = 0; i < tables.Count; i++)
            {
                results["item" + i] = tables[i].Rows.Cast<DataRow>()
                    .Select(row => tables[i].Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] == DBNull.Value ? null : row[c]))
                    .ToList();
            }
            return results;
        }
    }
}
