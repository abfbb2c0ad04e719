namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An upload client asking for a temporary token: its customer, listener, secret and address.
    /// </summary>
    public class DTO_HLClientInfo
    {
        public string CustomerGuid { get; set; }
        public string ListenerGuid { get; set; }
        public string SecretKey { get; set; }
        public string IPAddress { get; set; }
    }
}
