using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataField
    {
        public string AliasName { get; set; }
        public string ColumnName { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public bool DrillThruDefault { get; set; }
        public string DrillThruType { get; set; }
        public string FactFilter { get; set; }
        public string FactGroupName { get; set; }
        public string FactTableJoinKey { get; set; }
        public string FactTableName { get; set; }
        public int FieldId { get; set; }
        public int FieldKey { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string SqlFilter { get; set; }
        public string TableName { get; set; }
        public bool IsPromotedToPalette { get; set; }
        public int? Fk_DrillThruTypeId { get; set; }
        public int? Fk_FactGroupId { get; set; }
        public DTO_MetaData MetaData { get; set; }
        public HLDataType? DataType { get; set; }
    }
}
