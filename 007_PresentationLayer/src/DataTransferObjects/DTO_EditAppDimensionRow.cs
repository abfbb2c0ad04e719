using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_EditAppDimensionRow
    {
        public string AppDimensionGuid { get; set; }
        public object AppDimensionRow { get; set; }
        public int AppDimensionRowId { get; set; }
    }
}
