namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The palette columns of a visual unit detail's metadata field, as the query gives them.
    /// </summary>
    public class DTO_VisualUnitDetail_Master
    {
        public int FieldKey { get; set; }
        public string CategoryName { get; set; }
        public string FieldName { get; set; }
        public string FieldDesc { get; set; }
        public int? ScaleId { get; set; }
        public int RankOrganizer { get; set; }
        public string DataType { get; set; }
        public string FunctionName { get; set; }
        public string FunctionNameText { get; set; }
        public string DisplayInPalette { get; set; }
    }
}
