using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through set as the list of sets shows it.
    /// </summary>
    public class DTO_MDSTable
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FactGroupName { get; set; }
        public string DrillThruType { get; set; }
        public byte isDefault { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
    }
}
