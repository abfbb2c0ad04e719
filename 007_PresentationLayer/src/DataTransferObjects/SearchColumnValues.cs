namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A value that a drill-through grid's column is searched for.
    /// </summary>
    public class SearchColumnValues
    {
        public int MetadataId { get; set; }
        public object InputValue { get; set; }
    }
}
