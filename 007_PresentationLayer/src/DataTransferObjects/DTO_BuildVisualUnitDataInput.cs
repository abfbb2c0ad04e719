using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_BuildVisualUnitDataInput
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
        public DTO_VisualUnit VisualUnit { get; set; }
        public DataSet VisualUnitData { get; set; }
        public int VisualUnitId { get; set; }
    }
}
