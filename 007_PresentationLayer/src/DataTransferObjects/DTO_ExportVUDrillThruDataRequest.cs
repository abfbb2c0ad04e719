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
        public object drillThruDP { get; set; }
        public string drillThruSearchString { get; set; }
        public int drillThruSetId { get; set; }
        public List<object> InputSearchList { get; set; } = new List<object>();
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public int vuId { get; set; }
        public int vuTempId { get; set; }
    }
}
