using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UserVisualUnitDetail
    {
        public string AggregateFunction { get; set; }
        public string AxisType { get; set; }
        public int MetaDataId { get; set; }
        public int RubricId { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
