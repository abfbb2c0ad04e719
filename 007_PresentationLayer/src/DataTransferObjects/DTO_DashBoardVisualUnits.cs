using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DashBoardVisualUnits
    {
        public string DashboardAppGuid { get; set; }
        public string Name { get; set; }
        public string VisualUnitAppGuid { get; set; }
        public int vuId { get; set; }
    }
}
