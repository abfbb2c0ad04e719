using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FilterListMetaDataValue
    {
        public List<DTO_FilterValue> MetaDataValues { get; set; }
        public List<DTO_FilterValue> searchListValues { get; set; }
        public int totalRows { get; set; }
    }
}
