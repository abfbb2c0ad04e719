using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ExportVUDrillThruDataRequest
    {
        public string cellId { get; set; }
        public string cellValue { get; set; }
        public int dashBoardId { get; set; }
        public DrillThruDP drillThruDP { get; set; } = new DrillThruDP();
        public string drillThruSearchString { get; set; }
        public int drillThruSetId { get; set; }
        public List<SearchColumnValues> InputSearchList { get; set; } = new List<SearchColumnValues>();
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public int vuId { get; set; }
        public int vuTempId { get; set; }
    }
}
