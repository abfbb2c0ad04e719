using Amazon.SecurityToken.Model;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A temporary cloud storage token for a client: its bucket and credentials, or why there is none.
    /// </summary>
    public class HLToken
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string BucketName { get; set; }
        public Credentials Credentials { get; set; }
        public string crypto { get; set; }
        public bool delafterupload { get; set; }
        public string listenerinfo { get; set; }
    }
}
