/*
 * Static helpers that run raw SQL against SQL Server through Entity Framework Core, returning
 * typed lists, DataSets, row counts, identity values or stored-procedure results.
 * BaseDALInitialize stores the database name and command timeout in static fields. Most methods
 * then open a fresh FoundationsContext on that database and dispose it when the call ends, while
 * the overloads taking a DbContext run on the caller's context. Parameter dictionaries become
 * SqlParameters named "@" plus the key, with null values sent as DBNull. Failures in most methods
 * are rethrown as FoundationsException with status 500, carrying the SQL and a string form of the
 * parameters.
 */
using System.Collections.Generic;
using System.Net.Http.Json;
using System;
using Microsoft.Data.SqlClient;
using ValtaTo.Utilities;
using Microsoft.EntityFrameworkCore;
using EntityFrameworkCore.RawSQLExtensions.Extensions;
using System.Linq;
using System.Data;
using System.Net;

namespace Foundations.CommonPlatform.DataLayer
{
    public abstract class BaseDAL
    {
        public static Dictionary<string, object> Caches = new Dictionary<string, object>();
        private static string defaultDatabase = string.Empty;
        private static int queryTimeOut = 60;

        #region Static Methods

        /// <summary>
        /// Call this before the methods that open their own context, since each of them builds its
        /// FoundationsContext from the database name stored here.
        /// </summary>
        public static void BaseDALInitialize(string defaultDatabase)
        {
            BaseDAL.defaultDatabase = defaultDatabase;

            // The configured value goes through setCommandTimeOut, so a setting that converts to
            // zero or a negative number leaves the previous timeout (60 seconds at start) in
            // place.
            int defaultCommandTimeOut = Helper.ConvertToInt32(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.CommandDefaultTimeoutInSeconds));
            setCommandTimeOut(defaultCommandTimeOut);
        }

        public static void setCommandTimeOut(int timeOut)
        {
            // Non-positive values are ignored rather than stored; for example setCommandTimeOut(0)
            // keeps 60 and setCommandTimeOut(120) replaces it.
            if (timeOut > 0) queryTimeOut = timeOut;
        }

        public static int getCommandTimeOut()
        {
            return queryTimeOut;
        }

        public static List<T> Query<T>(string sql, Dictionary<string, object>? sqlParams = null)
        {
            // A null dictionary becomes empty, so the SQL runs with no parameters instead of
            // failing on the Keys call.
            sqlParams = sqlParams ?? new Dictionary<string, object>();
            List<T>? myList;
            List<SqlParameter?>? _sqlParams;

            try
            {
                // Convert the Dictionary Into the correct format for SqlClient
                _sqlParams =
                    sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();

                // The context lives only for this call, and ToList runs the query before it is
                // disposed so the results are already in memory.
                using (var context = new FoundationsContext(defaultDatabase))
                {
                    myList = context.Database.SqlQuery<T>(sql, _sqlParams?.ToArray()).ToList();
                }
            }
            catch (Exception e)
            {
                // Any failure, including bad parameter values and mapping errors, is wrapped with
                // the SQL text and parameters so the caller sees which statement failed.
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, "SQL WITH BAD DATA", String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), e);
                throw exception;
            }

            return myList;
        }

        // This version returns a Data<object> (Set)
        public static System.Data.DataSet Query(string sql, Dictionary<string, object>? sqlParams = null, int timeout = 0)
        {
            List<SqlParameter?> _sqlParams;

            try
            {
                // Starts empty so that a null dictionary still yields a valid, parameterless
                // query.
                _sqlParams = new List<SqlParameter?>();

                if (sqlParams != null)
                {
                    _sqlParams =
                        sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();
                }

                using (var context = new FoundationsContext(defaultDatabase))
                {
                    // Rows are read as object and turned into a DataSet by toDataSet while the
                    // context is still open.
                    return context.Database.SqlQuery<object>(sql, _sqlParams?.ToArray()).toDataSet();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, the database error's own message becomes the exception
                // message here, not a fixed text.
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, ex.Message, String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), ex);
                throw exception;
            }
        }

        public static int Execute(string sql, Dictionary<string, object>? sqlParams = null, int commandTimeout = 0)
        {
            int returnValue = 0;
            List<SqlParameter?> _sqlParams;

            try
            {
                // The null default is applied inside the try, so even errors from building
                // parameters reach the wrapping catch below.
                sqlParams = sqlParams ?? new Dictionary<string, object>();
                _sqlParams =
                    sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();

                using (var context = new FoundationsContext(defaultDatabase))
                {
                    // The timeout set here applies only to this context, which is discarded right
                    // after the statement.
                    context.Database.SetCommandTimeout(commandTimeout);

                    // ExecuteSqlRaw returns the number of rows the database reports as affected.
                    returnValue = context.Database.ExecuteSqlRaw(sql, _sqlParams?.ToArray());
                }

                return returnValue;
            }
            catch (Exception e)
            {
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, "SQL WITH BAD DATA", String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), e);
                throw exception;
            }
        }

        /// <summary>
        /// The caller's SQL is expected to be a single insert; the identity it generated is read
        /// back in the same batch.
        /// </summary>
        public static int? ExecuteReturnIdentityOrNull(string sql, Dictionary<string, object>? sqlParams = null, int commandTimeout = 0)
        {
            int? returnValue = null;
            List<SqlParameter?> _sqlParams;

            try
            {
                sqlParams = sqlParams ?? new Dictionary<string, object>();
                _sqlParams =
                    sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();

                using (var context = new FoundationsContext(defaultDatabase))
                {
                    context.Database.SetCommandTimeout(commandTimeout);

                    // For example "INSERT INTO T(a) VALUES(@a)" becomes "INSERT INTO T(a)
                    // VALUES(@a);SELECT CAST(SCOPE_IDENTITY() AS INT)"; SCOPE_IDENTITY is NULL
                    // when no identity value was made in this scope, which the int? result carries
                    // as null.
                    sql += ";SELECT CAST(SCOPE_IDENTITY() AS INT)";
                    // Single requires exactly one row from the appended SELECT and throws
                    // otherwise, which the catch then wraps.
                    returnValue = context.Database.SqlQuery<int?>(sql, _sqlParams?.ToArray()).Single();
                }

                return returnValue;
            }
            catch (Exception e)
            {
                // Because sql was extended before the query ran, the message shows the statement
                // with the appended SELECT.
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, "SQL WITH BAD DATA", String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), e);
                throw exception;
            }
        }
        #endregion

        #region SQL in Entity Framework

        /// <summary>
        /// Runs on the caller's context, which is neither created nor disposed here, so it can
        /// share that context's connection and transaction.
        /// </summary>
        public static List<T> Query<T>(DbContext ctx, string sql, Dictionary<string, object>? sqlParams = null)
        {
            List<T> myList;
            sqlParams = sqlParams ?? new Dictionary<string, object>();

            // Convert the dictionary into SqlParameters
            var _sqlParams = sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();

            try
            {
                myList = ctx.Database.SqlQuery<T>(sql, _sqlParams.ToArray()).ToList();
            }
            catch (Exception e)
            {
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, "SQL WITH BAD DATA", String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), e);
                throw exception;
            }

            return myList;
        }

        /// <summary>
        /// Has no try/catch, so database errors reach the caller as thrown rather than as
        /// FoundationsException.
        /// </summary>
        public static StoredProcResults RunStoredProcedure(string SqlStoredProcName, Dictionary<string, object> sqlParams)
        {
            var myList = new StoredProcResults();
            if (sqlParams == null)
            {
                sqlParams = new Dictionary<string, object>();
            }

            using (var context = new FoundationsContext(defaultDatabase))
            {
                // The command object is used only as a factory for provider-specific parameters;
                // the procedure itself runs through StoredProcedure below.
                using (var cmd = context.Database.GetDbConnection().CreateCommand())
                {
                    var parameters = new List<System.Data.Common.DbParameter>();

                    foreach (string key in sqlParams.Keys)
                    {
                        // Parameter names are used exactly as the keys are written, with no "@"
                        // added as in the methods above.
                        var parameter = cmd.CreateParameter();

                        // Set Key and Value
                        parameter.ParameterName = key;
                        parameter.Value = sqlParams[key] ?? DBNull.Value;
                        // Every value is sent typed as a string, whatever its runtime type.
                        parameter.DbType = DbType.String;

                        parameters.Add(parameter);
                    }
                    myList = context.Database.StoredProcedure<object>(SqlStoredProcName, parameters).toStoredProcResults();


                }
            }

            return myList;
        }

        /// <summary>
        /// Builds parameters the same way as RunStoredProcedure, keeping keys as names and typing
        /// all values as strings, but runs free SQL text instead of a procedure name.
        /// </summary>
        public static StoredProcResults rawQuery(string sql, Dictionary<string, object> Params)
        {
            var myList = new StoredProcResults();

            using (var context = new FoundationsContext(defaultDatabase))
            {
                using (var cmd = context.Database.GetDbConnection().CreateCommand())
                {
                    var parameters = new List<System.Data.Common.DbParameter>();

                    foreach (string key in Params.Keys)
                    {
                        var parameter = cmd.CreateParameter();

                        // Set Key and Value
                        parameter.ParameterName = key;
                        parameter.Value = Params[key] ?? DBNull.Value;
                        parameter.DbType = DbType.String;

                        parameters.Add(parameter);
                    }
                    // The result is converted with toStoredProcResults, so callers get the same
                    // shape as from RunStoredProcedure.
                    myList = context.Database.SqlQuery<object>(sql, parameters).toStoredProcResults();


                }
            }

            return myList;
        }


        /// <summary>
        /// Uses the caller's context, so the insert and the SCOPE_IDENTITY read happen on that
        /// context's connection and inside any transaction it has open.
        /// </summary>
        public static int ExecuteAndReturnIdentity(DbContext ctx, string sql, Dictionary<string, object>? sqlParams = null)
        {
            int returnValue = 0;

            sqlParams = sqlParams ?? new Dictionary<string, object>();


            // Convert the dictionary into SqlParameters
            List<SqlParameter?> _sqlParams = sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();

            try
            {
                sql += ";SELECT CAST(SCOPE_IDENTITY() AS INT)";
                // The result is read as a non-nullable int, unlike ExecuteReturnIdentityOrNull;
                // Single requires exactly one row.
                returnValue = ctx.Database.SqlQuery<int>(sql, _sqlParams.ToArray()).Single();
                return returnValue;
            }
            catch (Exception e)
            {
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, "SQL WITH BAD DATA", String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), e);
                throw exception;
            }
        }

        /// <summary>
        /// Same as the overload above, but on a new context for the default database that is
        /// disposed after the call.
        /// </summary>
        public static int ExecuteAndReturnIdentity(string sql, Dictionary<string, object>? sqlParams = null)
        {
            int returnValue = 0;

            sqlParams = sqlParams ?? new Dictionary<string, object>();


            // Convert the dictionary into SqlParameters
            List<SqlParameter?> _sqlParams = sqlParams.Keys.Select(x => new Microsoft.Data.SqlClient.SqlParameter("@" + x, sqlParams[x] ?? DBNull.Value)).ToList();

            try
            {
                using (var context = new FoundationsContext(defaultDatabase))
                {
                    // The SELECT is appended inside the same batch so SCOPE_IDENTITY sees the
                    // insert made by this statement.
                    sql += ";SELECT CAST(SCOPE_IDENTITY() AS INT)";
                    returnValue = context.Database.SqlQuery<int>(sql, _sqlParams.ToArray()).Single();
                }
                return returnValue;
            }
            catch (Exception e)
            {
                var exception = new FoundationsException(HttpStatusCode.InternalServerError, "SQL WITH BAD DATA", String.Format("Query Execute Error: {0} with params {1} ", new Object[] { sql, Helper.SafeToString(sqlParams) }), e);
                throw exception;
            }
        }
        #endregion
    }
}
