using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_SaveVUTarget
    {
        public string AggregateFunction { get; set; }
        public bool changePreset { get; set; }
        public int DashBoardId { get; set; }
        public int DefaultTargetId { get; set; }
        public int MetaDataId { get; set; }
        public int SubVisualUnitId { get; set; }
        public int TargetInputType { get; set; }
        public int TargetType { get; set; }
        public float? TargetValue { get; set; }
        public bool usePreset { get; set; }
        public int UserTargetId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
