using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SnapshotForFeed
    {
        public string Guid { get; set; }
        public DTO_VisualUnit VisualUnit { get; set; }
        public int VisualUnitId { get; set; }
    }
}
