namespace ValtaTo.DataTransferObjects
{
    public class KVPair
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
