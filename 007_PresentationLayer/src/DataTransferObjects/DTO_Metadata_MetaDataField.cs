using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A MetaDataField row joined with its palette configuration (MD_FieldKey is null when the field has none).
    /// </summary>
    public class DTO_Metadata_MetaDataField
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
        public int? Fk_CategoryId { get; set; }
        public int? MD_FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public HLDataType? DataType { get; set; }
        public bool? DisplayInPalette { get; set; }
        public bool? Available { get; set; }
        public bool? Filterable { get; set; }
        public bool? Measurable { get; set; }
        public string FunctionNameText { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool? ShowInUserSettings { get; set; }
        public bool? ShowUserSettingsFilter { get; set; }
        public bool? AddNewVUDefault { get; set; }
        public int? ScaleId { get; set; }
        public int? RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public int? Cardinality { get; set; }
        public int? DisplayRows { get; set; }
        public bool? IsPii { get; set; }

        public string DrillThruDefaultString { set => DrillThruDefault = ConvertToBool(value); }
        public bool? GetFilterfromFact { set => Get_FilterfromFact = value; }
        public string Fact_Filter { set => FactFilter = value; }
        public string DataTypeString { set => DataType = value == null ? null : EnumParse<HLDataType>(value); }
        public string DisplayInPaletteString { set => DisplayInPalette = value == null ? null : ConvertToBool(value); }
        public string FilterableString { set => Filterable = value == null ? null : ConvertToBool(value); }
        public string MeasurableString { set => Measurable = value == null ? null : ConvertToBool(value); }
        public string ShowInUserSettingsString { set => ShowInUserSettings = value == null ? null : ConvertToBool(value); }
        public string ShowUserSettingsFilterString { set => ShowUserSettingsFilter = value == null ? null : ConvertToBool(value); }
        public string AddNewVUDefaultString { set => AddNewVUDefault = value == null ? null : ConvertToBool(value); }
        public short? ScaleIdSmallInt { set => ScaleId = value; }
        public bool CreatePaletteConfiguration { get; set; }
        public bool IsFactColNonNullable { get; set; }
    }
}
