using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AutoNextDrillThru
    {
        public DataSet DrillThruData { get; set; }
        public string SortColumnStr { get; set; }
    }
}
