using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Target
    {
        public int Id { get; set; }
        public int TargetInputType { get; set; }
        public TargetType TargetType { get; set; }
        public float TargetValue { get; set; }
        public string BPValue { get; set; }
    }
}
