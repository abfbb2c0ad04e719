namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// What the token vendor knows of a client that asks for a temporary token (statuscode 1 when it may have one).
    /// </summary>
    public class DTO_TemporaryTokenInfo
    {
        public int statuscode { get; set; }
        public string username { get; set; }
        public string bucket { get; set; }
        public string crypto { get; set; }
        public string listenerinfo { get; set; }
    }
}
