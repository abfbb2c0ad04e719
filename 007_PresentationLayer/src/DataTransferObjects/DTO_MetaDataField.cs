using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataField: where a metadata field's column stands and how it joins its fact table.
    /// The set-only members take the columns that the queries give under other names.
    /// </summary>
    public class DTO_MetaDataField
    {
        public int FieldId { get; set; }
        public int FieldKey { get; set; }
        public string ColumnName { get; set; }
        public string TableName { get; set; }
        public string AliasName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public string FactTableJoinKey { get; set; }
        public string FactGroupName { get; set; }
        public string DrillThruType { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool DrillThruDefault { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string FactFilter { get; set; }
        public int? Fk_DrillThruTypeId { get; set; }
        public int? Fk_FactGroupId { get; set; }
        public int fk_FactTable { get; set; }
        public bool IsFactColNonNullable { get; set; }
        public bool IsPromotedToPalette { get; set; }
        public DateTime? DeletedOn { get; set; }
        public HLDataType? DataType { get; set; }
        public DTO_MetaData MetaData { get; set; }

        public string DrillThruDefaultString { set => DrillThruDefault = ConvertToBool(value); }
        public bool? GetFilterfromFact { set => Get_FilterfromFact = value; }
        public string Fact_Filter { set => FactFilter = value; }
        public string DataTypeString { set => DataType = EnumParse<HLDataType>(value); }
    }
}
