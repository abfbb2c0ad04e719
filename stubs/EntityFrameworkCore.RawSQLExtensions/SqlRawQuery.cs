// Stand-in for the EntityFrameworkCore.RawSQLExtensions package: the query that SqlQuery<T> and StoredProcedure<T> give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace EntityFrameworkCore.RawSQLExtensions.Extensions
{
    /// <summary>
    /// Runs through the context's command pipeline (so its interceptors apply). Enumerating it reads the first
    /// result set: a scalar T from the first column, any other T by matching column names to its properties, and
    /// object as one column-name-to-value dictionary per row. ReadResultSets gives every result set.
    /// </summary>
    public class SqlRawQuery<T> : IEnumerable<T>
    {
        private readonly DatabaseFacade database;
        private readonly string sql;
        private readonly List<DbParameter> parameters;

        public SqlRawQuery(DatabaseFacade database, string sql, IEnumerable<DbParameter> parameters)
        {
            this.database = database;
            this.sql = sql;
            this.parameters = (parameters ?? Enumerable.Empty<DbParameter>()).Where(p => p != null).ToList();
        }

        public List<DataTable> ReadResultSets()
        {
            List<DataTable> tables = new List<DataTable>();
            using (RelationalDataReader reader = Execute())
            {
                DbDataReader dbReader = reader.DbDataReader;
                do
                {
                    DataTable table = new DataTable("Table" + (tables.Count == 0 ? "" : tables.Count.ToString()));
                    for (int i = 0; i < dbReader.FieldCount; i++)
                        table.Columns.Add(UniqueName(table, dbReader.GetName(i)), typeof(object));
                    while (dbReader.Read())
                    {
                        object[] values = new object[dbReader.FieldCount];
                        dbReader.GetValues(values);
                        table.Rows.Add(values);
                    }
                    if (dbReader.FieldCount > 0)
                        tables.Add(table);
                } while (dbReader.NextResult());
            }
            return tables;
        }

        public IEnumerator<T> GetEnumerator()
        {
            DataTable table = ReadResultSets().FirstOrDefault() ?? new DataTable();
            return table.Rows.Cast<DataRow>().Select(Map).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private RelationalDataReader Execute()
        {
            IRawSqlCommandBuilder builder = database.GetService<IRawSqlCommandBuilder>();
            // the parameters go by their @names: the text is not a format string, so its braces stay as they are
            RawSqlCommand command = builder.Build(sql.Replace("{", "{{").Replace("}", "}}"), parameters.Cast<object>().ToArray());
            return command.RelationalCommand.ExecuteReader(new RelationalCommandParameterObject(
                database.GetService<IRelationalConnection>(),
                command.ParameterValues,
                null,
                ((IDatabaseFacadeDependenciesAccessor)database).Context,
                database.GetService<IRelationalCommandDiagnosticsLogger>(),
                CommandSource.FromSqlQuery));
        }

        private static string UniqueName(DataTable table, string name)
        {
            string unique = string.IsNullOrEmpty(name) ? "Column1" : name;
            for (int i = 1; table.Columns.Contains(unique); i++)
                unique = (string.IsNullOrEmpty(name) ? "Column" : name) + (i + 1);
            return unique;
        }

        private static T Map(DataRow row)
        {
            Type type = typeof(T);
            if (type == typeof(object))
                return (T)(object)row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c] == DBNull.Value ? null : row[c]);
            if (IsScalar(type))
                return (T)ConvertValue(row.Table.Columns.Count > 0 ? row[0] : null, type);
            T item = Activator.CreateInstance<T>();
            foreach (DataColumn column in row.Table.Columns)
            {
                PropertyInfo property = type.GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                    property.SetValue(item, ConvertValue(row[column], property.PropertyType));
            }
            return item;
        }

        private static bool IsScalar(Type type)
        {
            Type inner = Nullable.GetUnderlyingType(type) ?? type;
            return inner.IsPrimitive || inner.IsEnum || inner == typeof(string) || inner == typeof(decimal)
                || inner == typeof(DateTime) || inner == typeof(DateTimeOffset) || inner == typeof(Guid) || inner == typeof(byte[]);
        }

        private static object ConvertValue(object value, Type type)
        {
            Type inner = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (inner.IsInstanceOfType(value))
                return value;
            if (inner == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            if (inner.IsEnum)
                return value is string text ? Enum.Parse(inner, text, true) : Enum.ToObject(inner, value);
            if (inner == typeof(DateTime))
                return DateTime.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            if (inner == typeof(bool) && value is string flag)
                return flag == "1" || bool.Parse(flag);
            return Convert.ChangeType(value, inner, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
