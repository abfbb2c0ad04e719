using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The data point of a visual unit that a user drills into: its cell, measure, detail and dimension values,
    /// the sort columns, and the views already drilled through.
    /// </summary>
    public class DrillThruDP
    {
        public string cellId { get; set; } = string.Empty;
        public int meId { get; set; } = -1;
        public int vuDeId { get; set; } = -1;
        public List<DTO_DrillThruDimDP> dimDPs { get; set; } = new List<DTO_DrillThruDimDP>();
        public List<DTO_MetadataDrillThruColumn> sortColumns { get; set; } = new List<DTO_MetadataDrillThruColumn>();
        public List<DTO_VisualUnitDetail> pastDrillThruVUD { get; set; } = new List<DTO_VisualUnitDetail>();
    }
}
