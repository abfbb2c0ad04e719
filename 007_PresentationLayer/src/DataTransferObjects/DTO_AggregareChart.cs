using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AggregareChart
    {
        public string filteredMetadata { get; set; }
        public int measure { get; set; }
        public string seriesMetaData { get; set; }
        public string xAxisMetadata { get; set; }
    }
}
