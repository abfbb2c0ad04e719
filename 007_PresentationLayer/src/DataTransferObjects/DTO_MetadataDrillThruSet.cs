using System;
using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A drill-through set: the columns shown when a user drills into the rows behind a visual unit of a fact group.
    /// </summary>
    public class DTO_MetadataDrillThruSet
    {
        public int Id { get; set; }
        public string HLSysType { get; set; }
        public string Name { get; set; }
        public string FactGroupName { get; set; }
        public string DrillThruType { get; set; }
        public string FromTableQuery { get; set; }
        public string DefaultAliasName { get; set; }
        public byte isDefault { get; set; }
        public byte? RenderMode { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public string SortColumns { get; set; }
        public string AdditionalButtons { get; set; }
        public bool? IsSearchAllowed { get; set; }
        public bool? IsColumnSearchAllowed { get; set; }
        public bool Visible { get; set; }
        public int MeasureId { get; set; }
        public int fk_FactTable { get; set; }
        public int fk_DrillThruType { get; set; }
        public List<DTO_MetadataDrillThruColumn> drillThruSetColumns { get; set; } = new List<DTO_MetadataDrillThruColumn>();
    }
}
