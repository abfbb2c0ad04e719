namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A metadata field's look-up: its table, key, column and filters, and the fact table it may filter through.
    /// </summary>
    public class DTO_MetaDataLookUp
    {
        public string datatype { get; set; }
        public string tablename { get; set; }
        public string PrimaryKeyName { get; set; }
        public string ColumnName { get; set; }
        public string SqlFilter { get; set; }
        public bool Get_filterfromFact { get; set; }
        public string Fact_Filter { get; set; }
        public string Facttablename { get; set; }
        public string FactTableJoinKey { get; set; }
        public string aliasname { get; set; }
        public string SortColumnName { get; set; }

        public bool? Get_filterfromFactBool { set => Get_filterfromFact = value ?? false; }
    }
}
