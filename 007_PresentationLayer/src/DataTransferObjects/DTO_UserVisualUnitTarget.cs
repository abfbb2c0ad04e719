using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UserVisualUnitTarget
    {
        public string AggregateFunction { get; set; }
        public int MetaDataId { get; set; }
        public int SubVisualUnitId { get; set; }
        public int TargetId { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
