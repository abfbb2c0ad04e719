using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataTable
    {
        public int Id { get; set; }
        public string TableName { get; set; }
        public string PrimaryKeyName { get; set; }
        public string AliasName { get; set; }
        public string TableType { get; set; }
        public List<DTO_MetaDataTableRelation> MetaDataTableRelation { get; set; }
    }
}
