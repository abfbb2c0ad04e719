using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DrillThruDimDP
    {
        public int drill { get; set; }
        public int mdBId { get; set; }
        public int mdId { get; set; }
        public string val { get; set; }
    }
}
