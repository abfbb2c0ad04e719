using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of MetaDataPaletteConfiguration: how a metadata field shows in the palette and in reports.
    /// The set-only members take its Y/N and differently named columns.
    /// </summary>
    public class DTO_MetaDataPaletteConfiguration
    {
        public int _internalkey { get; set; }
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public HLDataType DataType { get; set; }
        public bool DisplayInPalette { get; set; }
        public bool Available { get; set; }
        public bool Filterable { get; set; }
        public bool Measurable { get; set; }
        public string FunctionNameText { get; set; }
        public int? CategoryDisplayOrder { get; set; }
        public int? FieldDisplayOrder { get; set; }
        public bool ShowInUserSettings { get; set; }
        public bool ShowUserSettingsFilter { get; set; }
        public bool AddNewVUDefault { get; set; }
        public int ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string FunctionName { get; set; }
        public int Cardinality { get; set; }
        public int DisplayRows { get; set; }
        public bool IsPii { get; set; }
        public int? Fk_CategoryId { get; set; }
        public bool isClosureSetParent { get; set; }

        public string DataTypeString { set => DataType = EnumParse<HLDataType>(value); }
        public string DisplayInPaletteString { set => DisplayInPalette = ConvertToBool(value); }
        public string FilterableString { set => Filterable = ConvertToBool(value); }
        public string MeasurableString { set => Measurable = ConvertToBool(value); }
        public string ShowInUserSettingsString { set => ShowInUserSettings = ConvertToBool(value); }
        public string ShowUserSettingsFilterString { set => ShowUserSettingsFilter = ConvertToBool(value); }
        public string AddNewVUDefaultString { set => AddNewVUDefault = ConvertToBool(value); }
        public short? ScaleIdSmallInt { set => ScaleId = value ?? 0; }
    }
}
