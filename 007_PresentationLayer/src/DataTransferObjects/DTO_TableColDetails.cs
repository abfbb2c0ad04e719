namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Whether a table's column takes nulls, and its default.
    /// </summary>
    public class DTO_TableColDetails
    {
        public string Is_Nullable { get; set; }
        public string Column_Default { get; set; }
    }
}
