namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A report's data as the table view shows it: its HTML, its rows and pages, and for a single-value report the values.
    /// </summary>
    public class DTO_BuildVisualUnitDataOutput
    {
        public string DataDisplayAsHtml { get; set; } = string.Empty;
        public int TotalRows { get; set; }
        public int TotalPages { get; set; }
        public bool ShowTablePercentages { get; set; }
        public bool IsSingleVU { get; set; }
        public object ReportData { get; set; }
    }
}
