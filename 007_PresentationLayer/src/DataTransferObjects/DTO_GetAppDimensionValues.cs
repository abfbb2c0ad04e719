using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_GetAppDimensionValues
    {
        public DTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; } = new List<DTO_AppDimensionField>();
        public DTO_AppDimension AppDimensionResponse { get; set; }
        public int AppDimensionRowCount { get; set; }
        public DataSet AppDimensionRows { get; set; }
    }
}
