using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DDTO_DrillThruSetForPresentation
    {
        public int Id { get; set; }
        public bool IsSystemDefault { get; set; }
        public string SetName { get; set; }
    }
}
