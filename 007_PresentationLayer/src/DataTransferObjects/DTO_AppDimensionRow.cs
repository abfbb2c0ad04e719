using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AppDimensionRow
    {
        public string AppDimensionGuid { get; set; }
        public int AppDimensionRowId { get; set; }
    }
}
