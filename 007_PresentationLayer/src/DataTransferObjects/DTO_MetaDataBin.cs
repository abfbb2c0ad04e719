using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A way of grouping a metadata field's values (ranges, intervals, custom groups) and the SQL that makes the groups.
    /// The *toEnum members take the bin's text columns.
    /// </summary>
    public class DTO_MetaDataBin : ICloneable
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Default { get; set; }
        public BinType BinType { get; set; }
        public HLDataType DataType { get; set; }
        public SqlDataType SqlDataType { get; set; }
        public string SqlColumnName { get; set; }
        public string SqlColumnText { get; set; }
        public string SqlGroupNumber { get; set; }
        public string FieldNameSuffix { get; set; }
        public SortOrder SortOrder { get; set; }
        public string CanDrillThru { get; set; }
        public List<DTO_MetaDataBinDetail> BinDetail { get; set; }

        public bool DefaultBin { get => Default; set => Default = value; }
        public string BinColumnName => SqlColumnName;
        public string BinCaseFilter => SqlGroupNumber;
        public string BinFieldName => FieldNameSuffix;
        public string BinTypetoEnum { set => BinType = EnumParse<BinType>(value); }
        public string DataTypetoEnum { set => DataType = EnumParse<HLDataType>(value); }
        public string SqlDataTypetoEnum { set => SqlDataType = EnumParse<SqlDataType>(value); }
        public string SortOrdertoEnum { set => SortOrder = EnumParse<SortOrder>(value); }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
