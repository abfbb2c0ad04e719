using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A node of the installation, as the master node knows it.
    /// </summary>
    public class DTO_NodeDetails
    {
        public string NodeGUID { get; set; }
        public string NodeName { get; set; }
        public string IPAddress { get; set; }
        public DateTime? LastDiscoveredOn { get; set; }
    }
}
