namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A download client asking for a temporary token: its customer and address.
    /// </summary>
    public class DtoSend
    {
        public string customerGuid { get; set; }
        public string ip { get; set; }
    }
}
