/*
 * Wraps a single shared NEST ElasticClient for the business layer. Initialize reads the
 * "elasticConfig" app setting, adds an "enabled" flag if it is missing, builds the client with
 * basic authentication, and starts one background keep-alive thread. Index management and
 * index-existence checks go to ElasticSearchDAL and block on its tasks. Document lookups, searches
 * and SQL queries use the static client directly, so Initialize must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Net.Http;
using Nest;
using Elasticsearch.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer
{
	public class ElasticSearchBL
    {
        #region "Private Attributes"
        /// <summary>
        /// Assigned only by Initialize when the config is enabled, and replaced on each such call;
        /// the keep-alive loop reads it fresh on every pass, so it picks up a replacement.
        /// </summary>
        private static ElasticClient client;
        #endregion

        public static void Initialize()
        {
            // The DAL is initialized first and outside the try block, so its failures are not
            // wrapped as a "NEST Client" error.
            Foundations.CoreQuery.ElasticSearchDAL.Initialize();
            try
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                // The JSON passed here is the default config, handed to GetAppSettingValue
                // together with the setting name.
                JObject elasticConfig = JObject.Parse((string)AppSettingBL.GetAppSettingValue("elasticConfig",
                    "{\"url\": \"http://localhost:9200\", \"username\": \"elastic\", \"password\": \"YOUR_PASSWORD\", \"enabled\": \"true\", \"keepAliveConfig\":[{\"key\":\"\", \"index\":\"\"}]}"));
                // A stored config without an "enabled" key is rebuilt with "enabled": "true",
                // keeping its url, username, password and keepAliveConfig. It is passed to
                // CheckAndUpdateAppSetting, and the string that call returns is parsed and used as
                // the config.
                JProperty keyExist = elasticConfig.Property("enabled");
                if (keyExist == null)
                    elasticConfig = JObject.Parse(Foundations.CommonPlatform.DataLayer.AppSettingDAL.CheckAndUpdateAppSetting("elasticConfig", "{\"url\": \"" +
                        (string)elasticConfig.GetValue("url") + "\", \"username\": \"" + (string)elasticConfig.GetValue("username") + "\", \"password\": \"" + (string)elasticConfig.GetValue("password") + "\", " +
                        "\"enabled\": \"true\", \"keepAliveConfig\":" + (JArray)elasticConfig.GetValue("keepAliveConfig") + "}"));

                // The client is created only when "enabled" is non-empty and not exactly "false";
                // the comparison is case-sensitive, so "False" or "no" still enable it.
                if (!String.IsNullOrEmpty((string)elasticConfig.GetValue("enabled")))
                {
                    if ((string)elasticConfig.GetValue("enabled") != "false")
                    {
                        var elasticSearchConnectionSettings = new ConnectionSettings(
                            new Uri((string)elasticConfig.GetValue("url"))
                            ).BasicAuthentication((string)elasticConfig.GetValue("username"), (string)elasticConfig.GetValue("password"));

                        client = new ElasticClient(elasticSearchConnectionSettings);

                        // The null check starts the thread once per process even if Initialize
                        // runs again. It is started after the client is assigned, and IsBackground
                        // keeps it from holding the process open at shutdown.
                        if (KeepAliveThread == null)
                        {
                            KeepAliveThread = new Thread(KeepAlive_ThreadAsync);
                            KeepAliveThread.IsBackground = true;
                            KeepAliveThread.Start();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the config or building the client is rethrown as a 500
                // FoundationsException with the original exception as its inner exception.
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, "Error while creating NEST Client: ", "See InnerException", ex);
            }
        }
        
        #region "Index Management Methods"

        /// <summary>
        /// Creates an Elasticsearch index if it doesn't already exist
        /// </summary>
        /// <param name="indexName">Name of the index to create</param>
        /// <param name="mappings">Optional index mappings</param>
        /// <returns>True if index was created or already exists</returns>
        public static bool CreateElasticIndexIfNotExists(string indexName, Func<CreateIndexDescriptor, ICreateIndexRequest> mappings = null)
        {
            // Waits on the DAL task with .Result, blocking the caller; a failure inside the task
            // surfaces as an AggregateException.
            return Foundations.CoreQuery.ElasticSearchDAL.CreateElasticIndexIfNotExistsAsync(indexName, mappings).Result;
        }

        /// <summary>
        /// Bulk index documents to an Elasticsearch index
        /// </summary>
        /// <typeparam name="T">Type of documents to index</typeparam>
        /// <param name="indexName">Index name</param>
        /// <param name="documents">List of documents</param>
        /// <param name="idSelector">Function to extract document ID from document</param>
        /// <returns>True if all documents were indexed successfully</returns>
        public static bool BulkIndexDocumentsAsync<T>(string indexName, List<T> documents, Func<T, string> idSelector = null) where T : class
        {
            // Synchronous despite its name: it blocks on the DAL's async bulk call and returns its
            // result.
            return Foundations.CoreQuery.ElasticSearchDAL.BulkIndexDocumentsAsync<T>(indexName, documents, idSelector).Result;
        }

        /// <summary>
        /// Bulk delete documents from an Elasticsearch index
        /// </summary>
        /// <param name="indexName">Index name</param>
        /// <param name="documentIds">List of document IDs to delete</param>
        /// <returns>True if all documents were deleted successfully</returns>
        public static bool BulkDeleteDocuments(string indexName, List<string> documentIds)
        {
            // Blocks on the DAL's async bulk delete and returns its boolean result.
            return Foundations.CoreQuery.ElasticSearchDAL.BulkDeleteDocumentsAsync(indexName, documentIds).Result;
        }

        #endregion

        #region "Basic NEST/Elasticsearch Methods"

        /// <summary>
        /// Fetches one document by id as an untyped object and logs the request's debug information
        /// at Info or Error level. Source is returned whether or not the response was valid.
        /// </summary>
        public static Object getDocument(string index, string key)
        {
            var response = client.Get<object>(key, idx => idx.Index(index));
            if (response.IsValid)
            {
                TracerHelper.Info(response.DebugInformation, "Platform", "getDocument");
            }
            else
            {
                TracerHelper.Error(response.DebugInformation, "Platform", "getDocument");
            }

            return response.Source;
        }

        /// <summary>
        /// Runs a phrase match on one field and returns only the fields listed in includeFields.
        /// For example, "name,city" is split into ["name","city"]. The result is returned as Object
        /// but is an IEnumerable of hit sources.
        /// </summary>
        public static Object getSearchResults(string index, string searchType, string searchField, string searchTerm, string includeFields)
        {
            try
            {
                var searchResponse = client.Search<object>(s => s
                    .Index(index)
                    .Source(sf => sf.Includes(i => i.Fields(includeFields.Split(','))))
                    .Query(q => q
                        .MatchPhrase(m => m
                            .Field(searchField)
                            .Query(searchTerm)
                        )
                    )
                );
                if (searchResponse.IsValid)
                {
                    TracerHelper.Info(searchResponse.DebugInformation, "Platform", "getSearchResults");
                }
                else
                {
                    TracerHelper.Error(searchResponse.DebugInformation, "Platform", "getSearchResults");
                }
                // Hits are projected lazily with Select, so the sources are read when the caller
                // enumerates the result.
                return searchResponse.Hits.Select(x => x.Source);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Elastic Search POC", "", "");
                // The error is reported to ErrorHandler first, then rethrown as a 500 carrying the
                // message and stack trace instead of the original exception.
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, ex.Message, ex.StackTrace, false);
            }
        }

        /// <summary>
        /// Generic query method for Elasticsearch queries
        /// </summary>
        public static IEnumerable<Object> getSearchResultsList(string index, string field, string query, string sortOrder = "", string sortField = "", int from = 0, int pageSize = 10)
        {
            try
            {
                var searchRes = client.Search<object>(
                    s =>
                    s.From(from)
                    .Size(pageSize)
                    .Index(index)
                    .Query(q => q.QueryString(qs => qs.AnalyzeWildcard(true).Query(query.ToLower()).Fields(field.Trim())))
                    );
                return searchRes.Hits.Select(x => x.Source);
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Elastic Search POC", "", "");
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, ex.Message, ex.StackTrace, false);
            }
        }

        #endregion

        #region "KeepAlive Threads"

        /// <summary>
        /// The single keep-alive thread. It is set only by Initialize, and only while null.
        /// </summary>
        private static Thread KeepAliveThread;

        /// <summary>
        /// Waits for the critical bootstrap, then loops forever. Every 30 seconds it re-reads
        /// elasticConfig, so keepAliveConfig changes apply without a restart, and it gets each
        /// listed document to keep the connection in use.
        /// </summary>
        private static async void KeepAlive_ThreadAsync()
        {
            AppSettingBL.WaitForCriticalBootStrap();

            while (true)
            {
                try
                {
                    Thread.Sleep(30000);
                    JObject elasticConfig = JObject.Parse((string)AppSettingBL.GetAppSettingValue("elasticConfig",
                        "{\"url\": \"http://localhost:9200\", \"username\": \"elastic\", \"password\": \"YOUR_PASSWORD\", \"keepAliveConfig\": [{\"key\":\"\", \"index\":\"\"}] }"));
                    JArray keepAliveConfig = (JArray)elasticConfig.GetValue("keepAliveConfig");
                    if (keepAliveConfig != null)
                    {
                        foreach (JObject keepAlive in keepAliveConfig)
                        {
                            // Entries with an empty key or index are skipped, so the default
                            // config's single blank entry sends no requests.
                            if ((string)keepAlive.GetValue("key") != "" && (string)keepAlive.GetValue("index") != "")
                            {
                                var response = client.Get<object>((string)keepAlive.GetValue("key"), idx => idx.Index((string)keepAlive.GetValue("index")));
                                // Only successful pings are logged; failures that do not throw
                                // pass silently.
                                if (response.IsValid)
                                {
                                    TracerHelper.Info(response.DebugInformation, "Platform", "KeepAlive_ThreadAsync");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed inside the loop, so one failed pass does
                    // not stop later ones.
                    TracerHelper.Error("ElasticBL KeepAlive Thread Exception: " + ex.StackTrace, "Platform", "KeepAlive_ThreadAsync");
                    ErrorHandler.AppHandleError(ex, "Exception in ElasticBL KeepAlive Thread: ");
                }
            }
        }


        #endregion

        /// <summary>
        /// Sends raw SQL to Elasticsearch's _sql endpoint through the low-level client and maps the
        /// JSON reply onto DTO_ElasticSearchSQL.
        /// </summary>
        public static DataTransferObjects.DTO_ElasticSearchSQL ExecuteElasticSQLquery(string sql)
        {
            DataTransferObjects.DTO_ElasticSearchSQL sqlResponse = new DataTransferObjects.DTO_ElasticSearchSQL();
            try
            {
                var requestData = new { query = sql };
                // Produces a body such as {"query":"SELECT name FROM idx"}.
                string jsonRequest = System.Text.Json.JsonSerializer.Serialize(requestData);
                var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");

                var responseBody = client.LowLevel
                    .DoRequest<Elasticsearch.Net.StringResponse>(
                                Elasticsearch.Net.HttpMethod.POST,
                                "_sql",
                                PostData.String(jsonRequest));

                if (responseBody.Success)
                {
                    // On success the DTO comes entirely from the response body; statusCode and
                    // statusmessage are set only on failure.
                    sqlResponse = System.Text.Json.JsonSerializer.Deserialize<DataTransferObjects.DTO_ElasticSearchSQL>(responseBody.Body);
                    return sqlResponse;
                }
                else
                {
                    // A non-success response is not thrown: the caller gets a DTO with statusCode
                    // -1, and the response body goes to the trace log.
                    sqlResponse.statusCode = -1;
                    sqlResponse.statusmessage = "failed executing SQL query against Elastic";
                    TracerHelper.Error("Error executing SQL query in Elasticsearch: " + responseBody.Body, "Platform", "ExecuteElasticSQLquery");
                }
            }
            catch (Exception ex)
            {
                sqlResponse.statusCode = -1;
                sqlResponse.statusmessage = "failed executing SQL query against Elastic";
                ErrorHandler.AppHandleError(ex, "Elastic Search SQL Query Execution");
                // The failure fields set just above never reach the caller, because the exception
                // is rethrown instead of the DTO being returned.
                throw new FoundationsException(System.Net.HttpStatusCode.InternalServerError, ex.Message, ex.StackTrace, false);
            }
            return sqlResponse;
        }

        #region "Index Validation Methods"

        /// <summary>
        /// Checks if an index exists in Elasticsearch
        /// </summary>
        /// <param name="indexName">Name of the index to check</param>
        /// <returns>True if index exists, false otherwise</returns>
        public static bool IndexExists(string indexName)
        {
            try
            {
                // Blocks on the DAL's async existence check.
                return Foundations.CoreQuery.ElasticSearchDAL.IndexExistsAsync(indexName).Result;
            }
            catch (Exception ex)
            {
                TracerHelper.Error($"IndexExists: Error checking if index '{indexName}' exists: {ex.Message}", "Platform", "IndexExists");
                ErrorHandler.AppHandleError(ex, $"IndexExists - Index: {indexName}");
                // Any exception gives false, so callers cannot tell a missing index from a failed
                // check without the logs.
                return false;
            }
        }

        #endregion
    }
}
