using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_SaveUserVisualUnitViewerType
    {
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public string IncludeInEmail { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public VisualUnitViewerType UpdateViewerType { get; set; }
        public int VisualUnitId { get; set; }
    }
}
