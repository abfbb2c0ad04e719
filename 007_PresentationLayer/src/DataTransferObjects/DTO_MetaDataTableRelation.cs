using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataTableRelation
    {
        public int _Id { get; set; }
        public string TableName { get; set; }
        public string RelatedTableName { get; set; }
        public string FK_Name { get; set; }
    }
}
