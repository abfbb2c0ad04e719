// Stand-in for Elasticsearch, which can't be had here: a small HTTP server on this machine that keeps each index's
// documents as JSON files in a folder and answers the calls the program makes through NEST: the cluster's info, index
// exists and create, bulk index and delete, get a document, and search (match_phrase, query_string, match_all, with
// from, size and source includes) over the documents it holds, and Elasticsearch SQL (_sql), which it hands to SQLite
// over a table per index. The elasticConfig setting's url points NEST at it (see the README).
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ElasticsearchStandIn
{
    public static class ElasticServer
    {
        /// <summary>
        /// Starts a server on the port given (a free one when 0) of this machine that keeps the indexes under the folder; its address.
        /// </summary>
        public static string Start(string folder, int port = 0)
        {
            port = StandIns.Program.PortOrFree(port);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            // the address by name, as the elasticConfig setting's default gives it (http://localhost:9200)
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context, folder));
                }
            });
            return "http://127.0.0.1:" + port;
        }

        private static readonly object Gate = new object();

        private static void Answer(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod;
            int status = 200;
            JToken answer;
            lock (Gate)
            {
                if (path.Length == 0)
                    answer = JObject.FromObject(new { name = "standin", cluster_name = "standin", version = new { number = "7.17.0", build_flavor = "default" }, tagline = "You Know, for Search" });
                else if (path[^1] == "_sql")
                {
                    try
                    {
                        answer = Sql(folder, (string)JObject.Parse(body)["query"]);
                    }
                    catch (SqliteException e)
                    {
                        status = 400;
                        answer = Error(e.Message);
                    }
                }
                else if (path[^1] == "_bulk")
                    answer = Bulk(folder, path.Length > 1 ? path[0] : null, body);
                else if (path.Length == 2 && path[1] == "_search")
                    answer = Search(folder, path[0], string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body));
                else if (path.Length == 3 && path[1] == "_doc")
                {
                    JObject document = Read(folder, path[0], path[2]);
                    status = document == null ? 404 : 200;
                    answer = new JObject { ["_index"] = path[0], ["_type"] = "_doc", ["_id"] = path[2], ["found"] = document != null, ["_source"] = document };
                }
                else if (path.Length == 1 && method == "PUT")
                {
                    bool exists = Directory.Exists(IndexFolder(folder, path[0]));
                    Directory.CreateDirectory(IndexFolder(folder, path[0]));
                    if (!exists && !string.IsNullOrWhiteSpace(body))
                        File.WriteAllText(Path.Combine(IndexFolder(folder, path[0]), MappingFile), body);
                    status = exists ? 400 : 200;
                    answer = exists ? Error("resource_already_exists_exception") : new JObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = path[0] };
                }
                else if (path.Length == 1 && (method == "HEAD" || method == "GET"))
                {
                    status = Directory.Exists(IndexFolder(folder, path[0])) ? 200 : 404;
                    answer = new JObject();
                }
                else
                {
                    status = 400;
                    answer = Error("not supported by the stand-in: " + method + " " + request.Url.AbsolutePath);
                }
            }
            byte[] bytes = method == "HEAD" ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=UTF-8";
            context.Response.AddHeader("X-Elastic-Product", "Elasticsearch");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Where an index keeps the mappings that it was created with (not a document: no .json).
        /// </summary>
        private const string MappingFile = "_mappings";

        /// <summary>
        /// Elasticsearch SQL, run by SQLite over a table per index: a column per field, typed as the index's mappings (or its
        /// documents' values) give it, and a row per document; answered as Elasticsearch does: {columns: [{name, type}], rows}.
        /// </summary>
        private static JObject Sql(string folder, string query)
        {
            using var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            var types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string indexFolder in Directory.Exists(folder) ? Directory.GetDirectories(folder) : Array.Empty<string>())
            {
                string mappings = Path.Combine(indexFolder, MappingFile);
                var properties = (JObject)(File.Exists(mappings) ? JObject.Parse(File.ReadAllText(mappings)) : new JObject())["mappings"]?["properties"] ?? new JObject();
                List<JObject> documents = Directory.GetFiles(indexFolder, "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
                foreach (JProperty field in properties.Properties())
                    types[field.Name] = (string)field.Value["type"];
                foreach (JProperty field in documents.SelectMany(d => d.Properties()).Where(p => !types.ContainsKey(p.Name)))
                    types[field.Name] = field.Value.Type == JTokenType.Integer ? "long" : field.Value.Type == JTokenType.Float ? "float" : "text";
                List<string> columns = properties.Properties().Select(p => p.Name).Union(documents.SelectMany(d => d.Properties()).Select(p => p.Name)).ToList();
                if (columns.Count == 0)
                    continue;
                Run(connection, "CREATE TABLE " + Quote(Path.GetFileName(indexFolder)) + " (" + string.Join(", ", columns.Select(c => Quote(c) + " " + SqliteType(types[c]))) + ")");
                foreach (JObject document in documents)
                    Run(connection, "INSERT INTO " + Quote(Path.GetFileName(indexFolder)) + " (" + string.Join(", ", columns.Select(Quote)) + ") VALUES ("
                        + string.Join(", ", columns.Select((c, i) => "$" + i)) + ")", columns.Select(c => ((JValue)document[c])?.Value).ToArray());
            }
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = query;
            using SqliteDataReader reader = command.ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
            string typeOf(int i) => types.TryGetValue(reader.GetName(i), out string type) ? type
                : rows.Select(row => row[i]).FirstOrDefault(value => value != null) switch { long => "long", double => "double", _ => "keyword" };
            return new JObject
            {
                ["columns"] = new JArray(Enumerable.Range(0, reader.FieldCount).Select(i => new JObject { ["name"] = reader.GetName(i), ["type"] = typeOf(i) })),
                ["rows"] = new JArray(rows.Select(row => new JArray(row)))
            };
        }

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        private static string SqliteType(string type) =>
            type is "long" or "integer" or "short" or "byte" ? "INTEGER" : type is "float" or "double" or "half_float" or "scaled_float" ? "REAL" : "TEXT";

        private static void Run(SqliteConnection connection, string sql, params object[] values)
        {
            using SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("$" + i, values[i] ?? DBNull.Value);
            command.ExecuteNonQuery();
        }

        private static JObject Error(string reason) => new JObject { ["error"] = new JObject { ["type"] = "illegal_argument_exception", ["reason"] = reason }, ["status"] = 400 };

        private static string IndexFolder(string folder, string index) => Path.Combine(folder, index);

        private static string DocumentFile(string folder, string index, string id) => Path.Combine(IndexFolder(folder, index), Uri.EscapeDataString(id) + ".json");

        private static JObject Read(string folder, string index, string id)
        {
            string file = DocumentFile(folder, index, id);
            return File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : null;
        }

        /// <summary>
        /// Index and delete actions, one line each, an index action's document on the line after it.
        /// </summary>
        private static JObject Bulk(string folder, string defaultIndex, string body)
        {
            var items = new JArray();
            string[] lines = body.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                JProperty action = JObject.Parse(lines[i]).Properties().First();
                var meta = (JObject)action.Value;
                string index = (string)meta["_index"] ?? defaultIndex;
                string id = (string)meta["_id"] ?? Guid.NewGuid().ToString("N");
                string file = DocumentFile(folder, index, id);
                string result;
                int status;
                if (action.Name == "delete")
                {
                    status = File.Exists(file) ? 200 : 404;
                    result = status == 200 ? "deleted" : "not_found";
                    File.Delete(file);
                }
                else
                {
                    Directory.CreateDirectory(IndexFolder(folder, index));
                    status = File.Exists(file) ? 200 : 201;
                    result = status == 201 ? "created" : "updated";
                    File.WriteAllText(file, lines[++i]);
                }
                items.Add(new JObject { [action.Name] = new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["status"] = status, ["result"] = result } });
            }
            return new JObject { ["took"] = 1, ["errors"] = false, ["items"] = items };
        }

        private static JObject Search(string folder, string index, JObject request)
        {
            string indexFolder = IndexFolder(folder, index);
            IEnumerable<(string Id, JObject Source)> documents = Directory.Exists(indexFolder)
                ? Directory.GetFiles(indexFolder, "*.json").OrderBy(f => f, StringComparer.Ordinal)
                    .Select(f => (Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(f)), JObject.Parse(File.ReadAllText(f))))
                : Enumerable.Empty<(string, JObject)>();
            var query = (JObject)request["query"];
            List<(string Id, JObject Source)> matches = documents.Where(d => Matches(d.Source, query)).ToList();
            string[] includes = request["_source"]?["includes"]?.Select(t => (string)t).ToArray();
            var hits = new JArray(matches.Skip((int?)request["from"] ?? 0).Take((int?)request["size"] ?? 10).Select(d => new JObject
            {
                ["_index"] = index, ["_type"] = "_doc", ["_id"] = d.Id, ["_score"] = 1.0,
                ["_source"] = includes == null ? d.Source : new JObject(d.Source.Properties().Where(p => includes.Contains(p.Name)))
            }));
            return new JObject
            {
                ["took"] = 1, ["timed_out"] = false, ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
                ["hits"] = new JObject { ["total"] = new JObject { ["value"] = matches.Count, ["relation"] = "eq" }, ["max_score"] = 1.0, ["hits"] = hits }
            };
        }

        /// <summary>
        /// Whether the document matches: match_phrase (the field holds the phrase), query_string (one of the fields, or any, holds
        /// the text, wildcards aside), match_all or no query; text compared without regard to case.
        /// </summary>
        private static bool Matches(JObject source, JObject query)
        {
            if (query == null || query["match_all"] != null)
                return true;
            if (query["match_phrase"] is JObject phrase)
            {
                JProperty field = phrase.Properties().First();
                string text = field.Value is JObject options ? (string)options["query"] : (string)field.Value;
                return Contains(source[field.Name], text);
            }
            if (query["query_string"] is JObject queryString)
            {
                string text = ((string)queryString["query"] ?? string.Empty).Replace("*", "");
                string[] fields = queryString["fields"]?.Select(t => (string)t).ToArray() ?? Array.Empty<string>();
                return (fields.Length == 0 ? source.Properties().Select(p => p.Value) : fields.Select(f => source[f])).Any(value => Contains(value, text));
            }
            return false;
        }

        private static bool Contains(JToken value, string text) =>
            value != null && value.Type != JTokenType.Null && value.ToString().Contains(text ?? string.Empty, StringComparison.OrdinalIgnoreCase);
    }
}
