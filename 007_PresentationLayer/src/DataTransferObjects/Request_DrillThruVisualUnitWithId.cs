using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_DrillThruVisualUnitWithId
    {
        public string callerType { get; set; }
        public int DashboardId { get; set; }
        public bool DrillThruForExport { get; set; }
        public string drillThruSearchString { get; set; }
        public int DrillThruSetId { get; set; }
        public List<DTO_VisualUnitDrillThruValue> DrillThruValues { get; set; } = new List<DTO_VisualUnitDrillThruValue>();
        public List<DTO_VisualUnitDetail> dynamicFilters { get; set; } = new List<DTO_VisualUnitDetail>();
        public List<SearchColumnValues> InputSearchList { get; set; } = new List<SearchColumnValues>();
        public bool IsForceLogging { get; set; }
        public int MeasureId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public List<DTO_VisualUnitDetail> pastAxisList { get; set; } = new List<DTO_VisualUnitDetail>();
        public int runId { get; set; }
        public string SortColumns { get; set; }
        public int VisualUnitId { get; set; }
    }
}
