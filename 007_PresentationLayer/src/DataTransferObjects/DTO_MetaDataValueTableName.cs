namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Where a metadata field's values are looked up: its table, column, key and filter.
    /// </summary>
    public class DTO_MetaDataValueTableName
    {
        public string columnname { get; set; }
        public string dimensiontablejoinkey { get; set; }
        public string tablename { get; set; }
        public string aliasName { get; set; }
        public string SqlControlFilter { get; set; }
        public string datatype { get; set; }
    }
}
