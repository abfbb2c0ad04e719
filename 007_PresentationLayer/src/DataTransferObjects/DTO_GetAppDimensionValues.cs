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
        // the dimension under the name the controller reads it by
        public DTO_AppDimension AppDimensionResponse => AppDimension;
        public int AppDimensionRowCount { get; set; }
        public DataSet AppDimensionRows { get; set; }
    }
}
