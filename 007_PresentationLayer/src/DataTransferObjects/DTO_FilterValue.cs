using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One value a filter can take: its text, its key and, for the platform's own filters, its SQL condition.
    /// </summary>
    public class DTO_FilterValue
    {
        public int Id { get; set; }
        public int MetaDataId { get; set; }
        public string DisplayText { get; set; }
        public string KeyValue { get; set; }
        public int DisplayOrder { get; set; }
        public HLDataType DataType { get; set; }
        public string FilterCondition { get; set; }
        public string SqlFilterCondition { get; set; }
        public bool Available { get; set; }
        public int _internal_types_filterlookup { get; set; }
    }
}
