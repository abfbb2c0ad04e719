// Stand-in for Microsoft SQL Server (see StandIn.cs): a SQLite command that copies each parameter's name and value
// into a SQLite parameter and runs its text through the T-SQL rewrites.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Linq;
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
            inner.CommandText = TSqlRewrites.Apply(CommandText);
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            inner.CommandText = TSqlRewrites.Apply(CommandText);
            return inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            inner.CommandText = TSqlRewrites.Apply(CommandText);
            return inner.ExecuteReader(behavior);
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
