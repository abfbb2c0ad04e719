using Newtonsoft.Json;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A filter that a measure applies by default: one of the platform's filters, or a value of its own
    /// (kept as JSON in MapDefaultFilters.FilterValue).
    /// </summary>
    public class DTO_MetaDataMapDefaultFilter
    {
        public int Id { get; set; }
        public bool Available { get; set; }
        public int? MetaDataFilterId { get; set; }
        public int MeasureMetaDataId { get; set; }
        public int FilterMetaDataId { get; set; }
        public DefaultFilterValue FilterValue { get; set; }
        public DTO_MetaDataFilter Filter { get; set; }

        public string _FilterValue { set => FilterValue = string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<DefaultFilterValue>(value); }

        public class DefaultFilterValue
        {
            public string FilterDataType { get; set; }
            public string FilterDisplayValue { get; set; }
            public string FilterValue { get; set; }
            public string FilterOptions { get; set; }
        }
    }
}
