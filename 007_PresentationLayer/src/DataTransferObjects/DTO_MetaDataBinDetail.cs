namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One group of a custom bin: its number, its label and the filter that selects its rows.
    /// </summary>
    public class DTO_MetaDataBinDetail
    {
        public int Id { get; set; }
        public int MetaDataBinId { get; set; }
        public int GroupNumber { get; set; }
        public string DisplayText { get; set; }
        public string SqlFilter { get; set; }
        public string CanDrillThru { get; set; }

        public string SqlFiltertoEmpty { set => SqlFilter = value ?? string.Empty; }
    }
}
