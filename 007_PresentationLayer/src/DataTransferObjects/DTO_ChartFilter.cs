using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ChartFilter
    {
        public string FilterValue { get; set; }
        public int MetaDataId { get; set; }
    }
}
