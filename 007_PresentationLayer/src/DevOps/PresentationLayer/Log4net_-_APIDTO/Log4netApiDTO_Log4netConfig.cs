/*
 * Log settings that default to 90 for DeleteLogDays and "1MB" for MaximumFileSize; TracerLog and
 * Delimiter stay null until set.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class Log4netApiDTO_Log4netConfig : ApiDTO
    {
        public string TracerLog { get; set; }
        public string MaximumFileSize { get; set; }
        public int DeleteLogDays { get; set; }
        public string Delimiter { get; set; }
        

        public Log4netApiDTO_Log4netConfig()
        {
            DeleteLogDays = 90;
            MaximumFileSize = "1MB";
        }
    }
}
