using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A resource reading that a node's monitor reports (CPU, memory, disk …).
    /// </summary>
    public class DTO_NodeStatistics
    {
        public string NodeGUID { get; set; }
        public string StatisticName { get; set; }
        public double StatisticValue { get; set; }
        public DateTime RecordedOn { get; set; }
    }
}
