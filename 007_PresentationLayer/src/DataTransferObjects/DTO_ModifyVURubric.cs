using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ModifyVURubric
    {
        public string AggregateFunction { get; set; }
        public int DashBoardId { get; set; }
        public string DataType { get; set; }
        public bool DeleteUserRubric { get; set; }
        public bool emailnotify { get; set; }
        public int MetaDataId { get; set; }
        public int TargetId { get; set; }
        public int UserRubricId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
