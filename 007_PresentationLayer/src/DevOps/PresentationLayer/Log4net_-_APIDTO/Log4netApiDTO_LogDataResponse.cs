/*
 * Returns a batch of log lines with total and returned counts, a current offset and a more-lines
 * flag. Nothing is initialised here, so Lines starts null.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class Log4netApiDTO_LogDataResponse : ApiDTO
    {
        public string[] Lines { get; set; }

        public long TotalLines { get; set; }

        public int ReturnedLines { get; set; }

        public long CurrentOffset { get; set; }

        public bool HasMoreLines { get; set; }

        public string LogFileType { get; set; }

        public string Message { get; set; }
    }
}
