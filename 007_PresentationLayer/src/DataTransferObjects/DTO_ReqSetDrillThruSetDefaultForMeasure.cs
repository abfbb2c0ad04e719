using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ReqSetDrillThruSetDefaultForMeasure
    {
        public int DrillThruSetId { get; set; }
        public int OldDrillThruSetId { get; set; }
        public List<DTO_MetadataDrillThruColumn> SortColumns { get; set; } = new List<DTO_MetadataDrillThruColumn>();
        public int VisualUnitDetailId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
