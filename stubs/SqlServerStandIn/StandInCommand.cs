// Stand-in for Microsoft SQL Server (see StandIn.cs): a SQLite command that copies each parameter's name and value
// into a SQLite parameter, matches the names to the text's without regard to case (as SQL Server does), runs the text
// through the T-SQL rewrites, and reads a column declared BIT as a Boolean (as SqlClient gives it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInCommand : DbCommand
    {
        private readonly SqliteCommand inner;
        private readonly StandInParameterCollection parameters;

        public StandInCommand(SqliteCommand inner)
        {
            this.inner = inner;
            parameters = new StandInParameterCollection(inner.Parameters);
        }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
        public override bool DesignTimeVisible { get => inner.DesignTimeVisible; set => inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }
        protected override DbConnection DbConnection { get => inner.Connection; set => inner.Connection = (SqliteConnection)value; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get => inner.Transaction; set => inner.Transaction = (SqliteTransaction)value; }

        public override void Cancel() => inner.Cancel();
        public override void Prepare() => inner.Prepare();
        protected override DbParameter CreateDbParameter() => inner.CreateParameter();

        public override int ExecuteNonQuery()
        {
            PrepareText();
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            PrepareText();
            return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            PrepareText();
            return new BitAsBooleanReader(inner.ExecuteReader(behavior));
        }

        private void PrepareText()
        {
            inner.CommandText = TSqlRewrites.Apply(CommandText);
            Dictionary<string, string> named = Regex.Matches(inner.CommandText, @"@(\w+)").Select(m => m.Groups[1].Value)
                .Distinct(StringComparer.OrdinalIgnoreCase).ToDictionary(name => name, StringComparer.OrdinalIgnoreCase);
            foreach (SqliteParameter parameter in inner.Parameters)
                if (named.TryGetValue(parameter.ParameterName.TrimStart('@', '$', ':'), out string spelled))
                    parameter.ParameterName = "@" + spelled;
        }

        /// <summary>
        /// The reader, with the values of the columns declared BIT as Booleans.
        /// </summary>
        private class BitAsBooleanReader : DbDataReader
        {
            private readonly SqliteDataReader inner;

            public BitAsBooleanReader(SqliteDataReader inner)
            {
                this.inner = inner;
            }

            private bool IsBit(int ordinal) => string.Equals(inner.GetDataTypeName(ordinal), "BIT", StringComparison.OrdinalIgnoreCase);

            public override object GetValue(int ordinal) => IsBit(ordinal) && !inner.IsDBNull(ordinal) ? inner.GetBoolean(ordinal) : inner.GetValue(ordinal);
            public override int GetValues(object[] values)
            {
                int count = Math.Min(values.Length, FieldCount);
                for (int i = 0; i < count; i++)
                    values[i] = GetValue(i);
                return count;
            }
            public override Type GetFieldType(int ordinal) => IsBit(ordinal) ? typeof(bool) : inner.GetFieldType(ordinal);
            public override T GetFieldValue<T>(int ordinal) => inner.GetFieldValue<T>(ordinal);
            public override object this[int ordinal] => GetValue(ordinal);
            public override object this[string name] => GetValue(GetOrdinal(name));
            public override int Depth => inner.Depth;
            public override int FieldCount => inner.FieldCount;
            public override bool HasRows => inner.HasRows;
            public override bool IsClosed => inner.IsClosed;
            public override int RecordsAffected => inner.RecordsAffected;
            public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
            public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
            public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
            public override char GetChar(int ordinal) => inner.GetChar(ordinal);
            public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
            public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
            public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
            public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
            public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
            public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
            public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
            public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
            public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
            public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
            public override string GetName(int ordinal) => inner.GetName(ordinal);
            public override int GetOrdinal(string name) => inner.GetOrdinal(name);
            public override string GetString(int ordinal) => inner.GetString(ordinal);
            public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
            public override bool NextResult() => inner.NextResult();
            public override bool Read() => inner.Read();
            public override IEnumerator GetEnumerator() => ((IEnumerable)inner).GetEnumerator();
            public override DataTable GetSchemaTable() => inner.GetSchemaTable();
            public override void Close() => inner.Close();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    inner.Dispose();
                base.Dispose(disposing);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Parameters of any provider, kept as SQLite parameters with the same names and values
        /// (a Guid as its text, as the stand-in's NEWID() writes it).
        /// </summary>
        private class StandInParameterCollection : DbParameterCollection
        {
            private readonly SqliteParameterCollection inner;

            public StandInParameterCollection(SqliteParameterCollection inner)
            {
                this.inner = inner;
            }

            private static SqliteParameter ToSqlite(object value)
            {
                if (value is SqliteParameter sqlite)
                    return sqlite;
                DbParameter parameter = (DbParameter)value;
                object parameterValue = parameter.Value ?? DBNull.Value;
                if (parameterValue is System.Data.SqlTypes.INullable sqlValue)
                    parameterValue = sqlValue.IsNull ? DBNull.Value : parameterValue.GetType().GetProperty("Value").GetValue(parameterValue);
                if (parameterValue is Guid guid)
                    parameterValue = guid.ToString();
                return new SqliteParameter(parameter.ParameterName, parameterValue);
            }

            public override int Count => inner.Count;
            public override object SyncRoot => inner.SyncRoot;
            public override int Add(object value) => inner.Add((object)ToSqlite(value));
            public override void AddRange(Array values)
            {
                foreach (object value in values)
                    Add(value);
            }
            public override void Clear() => inner.Clear();
            public override bool Contains(object value) => inner.Contains(value);
            public override bool Contains(string value) => inner.Contains(value);
            public override void CopyTo(Array array, int index) => inner.CopyTo(array, index);
            public override IEnumerator GetEnumerator() => inner.GetEnumerator();
            protected override DbParameter GetParameter(int index) => inner[index];
            protected override DbParameter GetParameter(string parameterName) => inner[parameterName];
            public override int IndexOf(object value) => inner.IndexOf(value);
            public override int IndexOf(string parameterName) => inner.IndexOf(parameterName);
            public override void Insert(int index, object value) => inner.Insert(index, ToSqlite(value));
            public override void Remove(object value) => inner.Remove(value);
            public override void RemoveAt(int index) => inner.RemoveAt(index);
            public override void RemoveAt(string parameterName) => inner.RemoveAt(parameterName);
            protected override void SetParameter(int index, DbParameter value) => inner[index] = ToSqlite(value);
            protected override void SetParameter(string parameterName, DbParameter value) => inner[parameterName] = ToSqlite(value);
        }
    }
}
