namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A column of an Elasticsearch SQL answer.
    /// </summary>
    public class Column
    {
        public string Name { get; set; }
    }
}
