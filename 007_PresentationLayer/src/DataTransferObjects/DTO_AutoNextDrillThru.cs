using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AutoNextDrillThru
    {
        public string DrillThruData { get; set; }
        public string SortColumnStr { get; set; }
    }
}
