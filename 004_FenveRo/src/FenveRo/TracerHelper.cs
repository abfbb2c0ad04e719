using log4net;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// The platform's trace log: each line names the area and the method that wrote it.
    /// </summary>
    public static class TracerHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TracerHelper));

        public static class TracingArea
        {
            public const string Platform = "Platform";
        }

        public static void Info(string message, string area = "", string method = "")
        {
            log.Info(Format(message, area, method));
        }

        public static void Error(string message, string area = "", string method = "")
        {
            log.Error(Format(message, area, method));
        }

        private static string Format(string message, string area, string method)
        {
            return area + "|" + method + "|" + message;
        }
    }
}
