using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FilterSearchListMetaDataValue
    {
        public List<string> filterValues { get; set; } = new List<string>();
        public string filterValueText { get; set; }
        public int metaDataId { get; set; }
    }
}
