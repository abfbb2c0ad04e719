using System;
using System.Collections.Generic;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A metadata field as reports use it: its palette configuration and the SQL that reaches its column.
    /// The set-only members take the columns that the metadata queries give under other names.
    /// </summary>
    public class DTO_MetaData
    {
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public HLDataType DataType { get; set; }
        public bool DisplayInPalette { get; set; }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public bool Measurable { get; set; }
        public bool ShowInUserSettings { get; set; }
        public bool ShowUserSettingsFilter { get; set; }
        public bool AddNewVUDefault { get; set; }
        public bool IsPii { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public int? Fk_CategoryId { get; set; }
        public int DisplayOrder { get; set; }
        public string FunctionName { get; set; }
        public string FunctionNameText { get; set; }
        public string FunctionName_forhavingclause { get; set; }
        public string SqlColumnFunction { get; set; }
        public string SqlColumnFunctionText { get; set; }
        public string TableType { get; set; }
        public string SqlColumnName1 { get; set; }
        public string SqlColumnName1_distinct { get; set; }
        public string SqlTableName1 { get; set; }
        public string SqlTableName1_PK { get; set; }
        public string SqlAliasName1 { get; set; }
        public string SqlFactTableName { get; set; }
        public string SqlFactTableName_PK { get; set; }
        public string SqlFactTableAliasName { get; set; }
        public string SqlFactTableJoinKey { get; set; }
        public string SqlFactGroupName { get; set; }
        public string SqlFieldName { get; set; }
        public string SqlFilter { get; set; }
        public string FactTableName { get; set; }
        public int fk_FactTable { get; set; }
        public List<string> FactGroupName { get; set; }
        public string FactFilter { get; set; }
        public bool? Get_FilterfromFact { get; set; }
        public string DimensionTableJoinKey { get; set; }
        public string DrillThruType { get; set; }
        public string DrillThruDefault { get; set; }
        public int? Fk_DrillThruTypeId { get; set; }
        public bool IsFactColNonNullable { get; set; }
        public string EmptyColor { get; set; }
        public string JavascriptTarget { get; set; }
        public string additionalClasses { get; set; }
        public List<string> ComputedCategoryName { get; set; }
        public List<DTO_MetaDataMapDefaultFilter> DefaultFilters { get; set; }

        public string DataTypeString { set => DataType = EnumParse<HLDataType>(value); }
        public string DisplayInPaletteString { set => DisplayInPalette = ConvertToBool(value); }
        public string FilterableString { set => Filterable = ConvertToBool(value); }
        public string MeasurableString { set => Measurable = ConvertToBool(value); }
        public string ShowInUserSettingsString { set => ShowInUserSettings = ConvertToBool(value); }
        public string ShowUserSettingsFilterString { set => ShowUserSettingsFilter = ConvertToBool(value); }
        public string AddNewVUDefaultString { set => AddNewVUDefault = ConvertToBool(value); }
        public short? ScaleIdSmallInt { set => ScaleId = value ?? 0; }
        public string FunctionNameTextString { set => FunctionNameText = value; }
        public string ColumnName { set => SqlColumnName1 = value; }
        public string TableName { set => SqlTableName1 = value; }
        public string PrimaryKeyName { set => SqlTableName1_PK = value; }
        public string AliasName { set => SqlAliasName1 = value; }
        public string FactTableName_PK { set => SqlFactTableName_PK = value; }
        public string FactTableAliasName { set => SqlFactTableAliasName = value; }
        public string FactTableJoinKey { set => SqlFactTableJoinKey = value; }
        public string FactDrillGroup { set => SqlFactGroupName = value; }
        public string Fact_Filter { set => FactFilter = value; }
    }
}
