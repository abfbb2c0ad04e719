using System;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One measure, dimension or filter of a visual unit.
    /// </summary>
    public class DTO_VisualUnitDetail : ICloneable
    {
        public DTO_MetaData MetaData { get; set; } = new DTO_MetaData();
        public int _internal_types_filterlookup { get; set; }
        public int DetailId { get; set; }
        public int VisualUnitId { get; set; }
        public int MetaDataId { get; set; }
        public string AxisType { get; set; }
        public AxisSubType AxisSubType { get; set; }
        public int DisplayOrder { get; set; }
        public HLAggregateFunction AggregateFunction { get; set; }
        public string AggregateFunctionName { get; set; }
        public DTO_MetaDataAggregate MetaDataAggregate { get; set; }
        public DTO_MetaDataBin MetaDataBin { get; set; } = new DTO_MetaDataBin();
        public string FilterValue { get; set; }
        public string FilterDisplayText { get; set; }
        public int InputFilterType { get; set; }
        public bool ImplicitFilter { get; set; }
        public string AllowDrillThru { get; set; }
        public int DrillThruSetId { get; set; }
        public string SortColumns { get; set; }
        public string FactTableName { get; set; }
        public DTO_MeasureSet MeasureSet { get; set; }
        public int BusinessParameterId { get; set; }
        public DTO_BusinessParameter BusinessParameter { get; set; }
        public int SingleValueReportId { get; set; }
        public DTO_VisualUnit SingleValueReport { get; set; }
        public int DefaultTargetId { get; set; }
        public DTO_Target DefaultTarget { get; set; }
        public int UserTargetId { get; set; }
        public DTO_Target UserTarget { get; set; }
        public int UserRubricId { get; set; }
        public DTO_Rubric UserRubric { get; set; } = new DTO_Rubric();

        public int MetaDataBinId { set => MetaDataBin = new DTO_MetaDataBin { Id = value }; }
        public int MeasureSetId { set => MeasureSet = value > 0 ? new DTO_MeasureSet { Id = value } : null; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
