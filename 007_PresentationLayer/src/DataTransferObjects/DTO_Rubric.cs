using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Rubric
    {
        public HLAggregateFunction _AggregateFunction { get; set; }
        public HLDataType _DataType { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool emailnotify { get; set; }
        public int Id { get; set; }
        public DateTime? LastNotifiedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public int MetaDataId { get; set; }
        public int TargetId { get; set; }
        public int UserId { get; set; }
        public DTO_Target TargetInfo { get; set; }
    }
}
