namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One value that a metadata field can take: its text and key.
    /// </summary>
    public class DTO_MetaDataValue
    {
        public int MetaDataId { get; set; }
        public string DisplayText { get; set; }
        public string DisplayDesc { get; set; }
        public int KeyValue { get; set; }
        public string SqlFilter { get; set; }

        public string FriendlyName { set => DisplayText = value; }
    }
}
