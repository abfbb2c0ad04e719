using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Report
    {
        public string ErrorMessage { get; set; }
        public int VisualUnitId { get; set; }
        public string VisualUnitName { get; set; }
        public int WorkspaceId { get; set; }
    }
}
