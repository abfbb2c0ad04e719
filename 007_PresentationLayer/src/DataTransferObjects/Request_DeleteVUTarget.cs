using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_DeleteVUTarget
    {
        public string AggregateFunction { get; set; }
        public bool changePreset { get; set; }
        public int defaultTargetId { get; set; }
        public int MetaDataId { get; set; }
        public int SubVisualUnitId { get; set; }
        public bool usePreset { get; set; }
        public int userTargetId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
