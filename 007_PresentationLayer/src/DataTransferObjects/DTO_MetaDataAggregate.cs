using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An aggregate function that a data type allows, and its SQL.
    /// </summary>
    public class DTO_MetaDataAggregate
    {
        public int Id { get; set; }
        public HLDataType DataType { get; set; }
        public string AggregateFunction { get; set; }
        public string SqlAggregateFunction { get; set; }
        public bool Default { get; set; }
        public string AggregationType { get; set; }

        public string DataTypeString { set => DataType = EnumParse<HLDataType>(value); }
        public string AggregateFunctiontoString { set => AggregateFunction = value; }
        public string SqlAggregateFunctiontoString { set => SqlAggregateFunction = value; }
        public string AggregationTypetoString { set => AggregationType = value; }
        public string DefaultChar { set => Default = ConvertToBool(value); }
    }
}
