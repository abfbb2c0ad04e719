using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using log4net;
using log4net.Config;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// The platform's trace log: each line names the area and the method that wrote it.
    /// </summary>
    public static class TracerHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TracerHelper));
        private static bool skipLogging;

        public static class TracingArea
        {
            public const string Platform = "Platform";
        }

        /// <summary>
        /// Starts the trace log from its settings; with isSkippingLogging only errors are written.
        /// </summary>
        public static void Initialize(string moreInfo, LogConfiguration configuration, bool isSkippingLogging, Dictionary<string, string> appSettings)
        {
            skipLogging = isSkippingLogging;
            ReInitializeLogConfig(LogConfiguration.BuildLog4NetConfig(configuration), configuration, false);
            Info("Trace log initialized: " + moreInfo, TracingArea.Platform, nameof(Initialize));
        }

        /// <summary>
        /// Applies a log4net configuration (resetting the one in force first when asked) and deletes
        /// the rolled-over log files older than the configuration's DeleteLogDays.
        /// </summary>
        public static void ReInitializeLogConfig(string log4NetConfig, LogConfiguration configuration, bool resetConfiguration)
        {
            if (string.IsNullOrEmpty(log4NetConfig))
                return;
            var repository = LogManager.GetRepository(typeof(TracerHelper).Assembly);
            if (resetConfiguration)
                repository.ResetConfiguration();
            XmlDocument document = new XmlDocument();
            document.LoadXml(log4NetConfig);
            XmlConfigurator.Configure(repository, document.DocumentElement);
            DeleteOldLogs(configuration);
        }

        public static void Info(string message, string moduleName = "", string path = "")
        {
            if (!skipLogging)
                log.Info(Format(message, moduleName, path));
        }

        public static void Error(string message, string area = "", string method = "")
        {
            log.Error(Format(message, area, method));
        }

        private static string Format(string message, string area, string method)
        {
            return area + "|" + method + "|" + message;
        }

        private static void DeleteOldLogs(LogConfiguration configuration)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(configuration.TracerLog));
            if (!Directory.Exists(folder))
                return;
            DateTime oldest = DateTime.Now.AddDays(-configuration.DeleteLogDays);
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(configuration.TracerLog) + ".*"))
            {
                if (File.GetLastWriteTime(file) < oldest)
                    File.Delete(file);
            }
        }
    }
}
