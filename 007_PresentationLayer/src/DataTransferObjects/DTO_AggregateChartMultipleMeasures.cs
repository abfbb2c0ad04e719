using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AggregateChartMultipleMeasures
    {
        public string filteredMetadata { get; set; }
        public List<string> measureName { get; set; } = new List<string>();
        public List<double> measures { get; set; } = new List<double>();
        public double measureValue { get; set; }
        public string xAxisMetadata { get; set; }
    }
}
