namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A table of the database, and the database it is in (empty for the program's own).
    /// </summary>
    public class DTO_DatabaseTable
    {
        public string TableName { get; set; }
        public string DatabaseName { get; set; }
    }
}
