using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValtaTo.CommonPlatform;

namespace FoundationsNativeMessagingApp
{
    /// <summary>
    /// The host's log: a file per run in MessageLogLocation (which UploadLogs sends to the Foundations server), and the
    /// audits, activities and client-side exceptions that the host posts to the server of the signed-in user.
    /// </summary>
    public static class Log
    {
        private static readonly object fileLock = new object();
        private static string logFile;

        public static bool Active { get; set; }

        public static string MessageLogLocation { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FoundationsNativeMessaging", "logs");

        /// <summary>
        /// Makes the log folder; false when it can't be made.
        /// </summary>
        public static bool CreateSetup()
        {
            try
            {
                Directory.CreateDirectory(MessageLogLocation);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts this run's log file.
        /// </summary>
        public static void init()
        {
            logFile = Path.Combine(MessageLogLocation, DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".log");
        }

        /// <summary>
        /// Writes the message to the log; with an audit or activity type, a server and a token, also posts it to the server (an
        /// activity under the user whose id begins the message: the host writes "userId|email|name: ...").
        /// </summary>
        public static void LogMessage(AuditType? auditType, ActivityType? activityType, string message, string hlToken = null, string serverUrl = null)
        {
            Write(message);
            if (auditType != null)
                Post(serverUrl, hlToken, "API/v3/Audit/PACS", new JObject { ["AuditType"] = (int)auditType, ["AuditMessage"] = message });
            if (activityType != null)
                Post(serverUrl, hlToken, "API/V3/Activity/PostData", new JObject { ["ActivityType"] = (int)activityType, ["ActivityMessage"] = message,
                    ["UserId"] = int.TryParse(message.Split('|')[0], out int userId) ? userId : 0 });
        }

        /// <summary>
        /// Writes the exception to the log and posts it to the server's client-side exceptions.
        /// </summary>
        public static void CallClientSideException(ApiDTO_ExceptionTrack exceptionDTO, string serverUrl, string hlToken)
        {
            Write(exceptionDTO.source + ": " + exceptionDTO.exception);
            Post(serverUrl, hlToken, "API/v3/ClientSideExceptions", new JObject
            {
                ["exception"] = new JObject { ["Message"] = exceptionDTO.exception.Message, ["StackTrace"] = exceptionDTO.exception.StackTrace },
                ["ExceptionTime"] = exceptionDTO.ExceptionTime,
                ["source"] = exceptionDTO.source
            });
        }

        private static void Write(string message)
        {
            if (!Active || logFile == null)
                return;
            lock (fileLock)
                File.AppendAllText(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }

        private static void Post(string serverUrl, string hlToken, string route, JObject body)
        {
            if (string.IsNullOrEmpty(serverUrl) || string.IsNullOrEmpty(hlToken))
                return;
            try
            {
                using (HttpClient client = new HttpClient { BaseAddress = new Uri(serverUrl) })
                {
                    client.DefaultRequestHeaders.Add("hl-user-token", hlToken);
                    HttpContent content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                    client.PostAsync(route, content).Wait();
                }
            }
            catch (Exception e)
            {
                Write("Unable to post to " + serverUrl + route + ": " + e.Message);
            }
        }
    }
}
