using System;
using System.Security;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// The trace log's settings (kept as JSON in the Log4netConfiguration app setting) and the log4net
    /// configuration built from them.
    /// </summary>
    public class LogConfiguration
    {
        public string TracerLog { get; set; } = "logs/FoundationsTrace.log";
        public string MaximumFileSize { get; set; } = "1MB";
        public int DeleteLogDays { get; set; } = 90;
        public string Delimiter { get; set; } = "|";

        /// <summary>
        /// A log4net configuration with one rolling file appender on TracerLog, its fields split by Delimiter.
        /// </summary>
        public static string BuildLog4NetConfig(LogConfiguration configuration)
        {
            if (configuration == null || string.IsNullOrEmpty(configuration.TracerLog))
                return string.Empty;
            string delimiter = SecurityElement.Escape(configuration.Delimiter ?? "|");
            return "<log4net>"
                + "<appender name=\"TracerLog\" type=\"log4net.Appender.RollingFileAppender\">"
                + "<file value=\"" + SecurityElement.Escape(configuration.TracerLog) + "\" />"
                + "<appendToFile value=\"true\" />"
                + "<rollingStyle value=\"Size\" />"
                + "<maxSizeRollBackups value=\"-1\" />"
                + "<maximumFileSize value=\"" + SecurityElement.Escape(configuration.MaximumFileSize) + "\" />"
                + "<lockingModel type=\"log4net.Appender.FileAppender+MinimalLock\" />"
                + "<layout type=\"log4net.Layout.PatternLayout\">"
                + "<conversionPattern value=\"%date" + delimiter + "%level" + delimiter + "%message%newline\" />"
                + "</layout>"
                + "</appender>"
                + "<root><level value=\"ALL\" /><appender-ref ref=\"TracerLog\" /></root>"
                + "</log4net>";
        }
    }
}
