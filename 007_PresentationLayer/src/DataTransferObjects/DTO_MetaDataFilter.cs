using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One of the platform's own filters (MetadataFilter): its text, condition and SQL.
    /// </summary>
    public class DTO_MetaDataFilter
    {
        public int Id { get; set; }
        public string DataType { get; set; }
        public string FilterCondition { get; set; }
        public string DisplayText { get; set; }
        public bool Available { get; set; }
        public string KeyValue { get; set; }
        public int DisplayOrder { get; set; }
        public string SQLFilterCondition { get; set; }
        public bool HideInPalette { get; set; }
        public string FilterOptions { get; set; }

        public string DataTypeString { set => DataType = value; }
    }
}
