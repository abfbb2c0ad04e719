using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_ExploreVisualUnit
    {
        public int exploreReuseId { get; set; }
        public DTO_VisualUnit VisualUnit { get; set; } = new DTO_VisualUnit();
        public int VisualUnitId { get; set; }
    }
}
