namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A stored file as a form lists it: its stored name, the file it came from, its type and size in bytes.
    /// </summary>
    public class FileInfoDTO
    {
        public string FileName { get; set; }
        public string FromFile { get; set; }
        public string ContentType { get; set; }
        public int FileSize { get; set; }
    }
}
