namespace ValtaTo.DataTransferObjects
{
    public class KeyValueItem
    {
        public string key { get; set; }
        public object Value { get; set; }
    }
}
