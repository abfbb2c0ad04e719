namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The trace log's settings as the screen edits them: its file, its size in MB, days kept, and field delimiter.
    /// </summary>
    public class Log4netDTO_Log4netConfig
    {
        public string TracerLog { get; set; }
        public string MaximumFileSize { get; set; }
        public int DeleteLogDays { get; set; }
        public string Delimiter { get; set; }
    }

    /// <summary>
    /// A page of a log file's lines, newest first, and where the page stands in the file.
    /// </summary>
    public class Log4netDTO_LogDataResponse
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
