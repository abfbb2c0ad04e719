using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DDTO_VisualUnitDetail
    {
        public AxisSubType AxisSubType { get; set; }
        public string AxisType { get; set; }
        public int BusinessParameterId { get; set; }
        public int DisplayOrder { get; set; }
        public string FilterValue { get; set; }
        public string InputFilterType { get; set; }
        public DTO_MeasureSet MeasureSet { get; set; }
        public DTO_MetaData MetaData { get; set; }
        public DTO_MetaDataAggregate MetaDataAggregate { get; set; }
        public DTO_MetaDataBin MetaDataBin { get; set; }
        public int MetaDataId { get; set; }
        public List<DTO_MetaDataUserAttribute> MetaDataUserAttribute { get; set; } = new List<DTO_MetaDataUserAttribute>();
        public DTO_MetaDataValue MetaDataValue { get; set; }
        public int SingleValueReportId { get; set; }
        public string SVUName { get; set; }
        public DDTO_RunVisualUnitResult SVUResult { get; set; }
    }
}
