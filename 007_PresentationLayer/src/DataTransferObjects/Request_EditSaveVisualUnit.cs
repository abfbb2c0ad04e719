using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_EditSaveVisualUnit
    {
        public string callerType { get; set; }
        public int DashBoardId { get; set; }
        public string dashboardName { get; set; }
        public DTO_ChartSettings updateChartSettings { get; set; }
        public DTO_ChartSwitch updateChartSwitch { get; set; }
        public DTO_TableSettings updateTableSettings { get; set; }
        public DTO_VisualUnit VisualUnit { get; set; } = new DTO_VisualUnit();
        public int VisualUnitId { get; set; }
    }
}
