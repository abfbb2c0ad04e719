using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_TakeNewSnapshotRequest
    {
        public string ChartSvg { get; set; }
        public string ChartType { get; set; }
        public string Note { get; set; }
        public int VisualUnitId { get; set; }
    }
}
