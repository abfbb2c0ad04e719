using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaData
    {
        public string FieldDesc { get; set; }
        public int FieldKey { get; set; }
        public string FieldName { get; set; }
        public string FunctionNameText { get; set; }
        public string FunctionName_forhavingclause { get; set; }
        public string JavascriptTarget { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlColumnFunction { get; set; }
        public string SqlColumnFunctionText { get; set; }
        public string SqlColumnName1_distinct { get; set; }
        public string SqlColumnName1 { get; set; }
        public List<string> FactGroupName { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactGroupName { get; set; }
        public string SqlFactTableJoinKey { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableName_PK { get; set; }
        public string SqlFieldName { get; set; }
        public string SqlFilter { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string additionalClasses { get; set; }
        public List<string> ComputedCategoryName { get; set; }
        public List<DTO_MetaDataMapDefaultFilter> DefaultFilters { get; set; }
        public string CategoryName { get; set; }
        public HLDataType DataType { get; set; }
        public bool DisplayInPalette { get; set; }
        public int DisplayOrder { get; set; }
        public string DrillThruType { get; set; }
        public bool DrillThruDefault { get; set; }
        public string EmptyColor { get; set; }
        public string FactFilter { get; set; }
        public int? Fk_DrillThruTypeId { get; set; }
        public string FactTableName { get; set; }
        public int fk_FactTable { get; set; }
    }
}
