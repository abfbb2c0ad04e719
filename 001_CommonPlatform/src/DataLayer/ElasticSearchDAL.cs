using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Elasticsearch.Net;
using Foundations.CommonPlatform.DataLayer;
using Nest;
using Newtonsoft.Json.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;

namespace Foundations.CoreQuery
{
    /// <summary>
    /// The columns and rows of an Elasticsearch SQL query, and each row as column name to value.
    /// </summary>
    public class ElasticSqlResult
    {
        public List<string> Columns { get; set; } = new List<string>();
        public List<List<object>> Rows { get; set; } = new List<List<object>>();
        public List<Dictionary<string, object>> resultData { get; set; } = new List<Dictionary<string, object>>();
    }

    /// <summary>
    /// Elasticsearch, where the content guide's labels and "elastic" reports' data are kept: its client (the elasticConfig
    /// setting: url, username, password, enabled), indexes and their documents, and SQL queries; and the SQL of a visual
    /// unit whose fact group is "elastic", in Elasticsearch SQL (its fact table names the index).
    /// </summary>
    public class ElasticSearchDAL : BaseDAL
    {
        private static ElasticClient client;

        public static void Initialize()
        {
            JObject config = JObject.Parse(AppSettingDAL.AppSettingValue("elasticConfig",
                "{\"url\": \"http://localhost:9200\", \"username\": \"elastic\", \"password\": \"YOUR_PASSWORD\", \"enabled\": \"true\", \"keepAliveConfig\":[{\"key\":\"\", \"index\":\"\"}]}"));
            if ((string)config["enabled"] != "false")
                client = new ElasticClient(new ConnectionSettings(new Uri((string)config["url"])).BasicAuthentication((string)config["username"], (string)config["password"]));
        }

        private static ElasticClient Client => client ?? throw new InvalidOperationException("Elasticsearch is not configured (elasticConfig) or not enabled.");

        /// <summary>
        /// Runs an Elasticsearch SQL query (its first page of rows).
        /// </summary>
        public static async Task<ElasticSqlResult> ExecuteElasticSQLQueryAsync(string sql)
        {
            StringResponse response = await Client.LowLevel.Sql.QueryAsync<StringResponse>(PostData.Serializable(new { query = sql }));
            if (!response.Success)
                throw new InvalidOperationException("Elasticsearch SQL failed: " + response.Body);
            JObject body = JObject.Parse(response.Body);
            var result = new ElasticSqlResult { Columns = body["columns"].Select(column => (string)column["name"]).ToList() };
            foreach (JArray row in body["rows"])
            {
                List<object> values = row.Select(value => ((JValue)value).Value).ToList();
                result.Rows.Add(values);
                result.resultData.Add(result.Columns.Select((column, i) => (column, values[i])).ToDictionary(c => c.column, c => c.Item2));
            }
            return result;
        }

        /// <summary>
        /// The index's drafts (version 10000): their ids, versions and English text.
        /// </summary>
        public static Task<ElasticSqlResult> GetDocumentsToPublish(string indexName)
        {
            return ExecuteElasticSQLQueryAsync("SELECT Id, version, \"en\" FROM \"" + indexName + "\" WHERE version = 10000");
        }

        public static async Task<bool> IndexExistsAsync(string indexName)
        {
            return !string.IsNullOrEmpty(indexName) && (await Client.Indices.ExistsAsync(indexName)).Exists;
        }

        public static async Task<bool> CreateElasticIndexIfNotExistsAsync(string indexName, Func<CreateIndexDescriptor, ICreateIndexRequest> mappings = null)
        {
            return await IndexExistsAsync(indexName) || (await Client.Indices.CreateAsync(indexName, mappings)).IsValid;
        }

        /// <summary>
        /// Writes the documents to the index (each under the id given, when a selector is given); whether all were written.
        /// </summary>
        public static async Task<bool> BulkIndexDocumentsAsync<T>(string indexName, List<T> documents, Func<T, string> idSelector = null) where T : class
        {
            BulkResponse response = await Client.BulkAsync(bulk => bulk.Index(indexName).Refresh(Refresh.True)
                .IndexMany(documents, (operation, document) => idSelector == null ? operation : operation.Id(idSelector(document))));
            return response.IsValid && !response.Errors;
        }

        public static async Task<bool> BulkDeleteDocumentsAsync(string indexName, List<string> documentIds)
        {
            BulkResponse response = await Client.BulkAsync(bulk => bulk.Index(indexName).Refresh(Refresh.True)
                .DeleteMany<object>(documentIds, (operation, id) => operation.Id(id)));
            return response.IsValid && !response.Errors;
        }

        /// <summary>
        /// A visual unit's SQL as Elasticsearch SQL reads it: names quoted with double quotes, text without the N prefix.
        /// </summary>
        public static DDTO_RunVisualUnitResult ComputeElasticSQL(DTO_User userContext, DDTO_VisualUnit visualUnit, int measureId, bool isDrillThru, int drillThruSetId, string searchString,
            bool disableSort, List<SearchColumnValues> inputSearchList, bool skipFetchRowCount, string sortColumns, bool isElastic)
        {
            DDTO_RunVisualUnitResult result = VisualUnitDAL.BuildQuery(visualUnit, measureId, isDrillThru, drillThruSetId, inputSearchList, skipFetchRowCount, sortColumns, disableSort);
            result.SearchString = searchString ?? string.Empty;
            result.SqlString = Regex.Replace(Regex.Replace(result.SqlString, @"\[((?:[^\]]|\]\])*)\]", m => "\"" + m.Groups[1].Value.Replace("]]", "]") + "\""), @"(?<![\w'])N'", "'")
                .Replace("@SearchString", "'" + result.SearchString.Replace("'", "''") + "'");
            return result;
        }
    }
}
