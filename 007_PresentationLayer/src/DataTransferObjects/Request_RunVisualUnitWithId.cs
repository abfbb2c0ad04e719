using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_RunVisualUnitWithId
    {
        public bool BuilDQuery { get; set; }
        public string callerType { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public int DashBoardId { get; set; }
        public List<DTO_VisualUnitDetail> dynamicFilters { get; set; } = new List<DTO_VisualUnitDetail>();
        public int forceRefresh { get; set; }
        public bool IsForceLogging { get; set; }
        public Dictionary<(int visualUnitDetailId, int originalBinId), DTO_MetaDataBin> replacementBins { get; set; }
        public int runId { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
        public int VisualUnitId { get; set; }
    }
}
