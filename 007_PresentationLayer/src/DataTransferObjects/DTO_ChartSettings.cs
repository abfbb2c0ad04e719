using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ChartSettings
    {
        public SortOrder ChartSortOrder { get; set; }
        public bool ShowChartSummation { get; set; }
        public bool showPercentageTrend { get; set; }
        public bool ApplySettings { get; set; }
        public bool ShowChartAnimation { get; set; }
        public bool ShowChartDataLabel { get; set; }
        public bool ShowChartZeroValue { get; set; }
        public bool ShowStacked { get; set; }
    }
}
