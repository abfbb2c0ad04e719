using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FilterAppDimensionValues
    {
        public DTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; } = new List<DTO_AppDimensionField>();
        public string AppDimensionGuid { get; set; }
        public int AppDimensionRowCount { get; set; }
        public DataSet AppDimensionRowsRes { get; set; }
        public string SearchText { get; set; }
        public string SortDir { get; set; }
        public string SortField { get; set; }
    }
}
