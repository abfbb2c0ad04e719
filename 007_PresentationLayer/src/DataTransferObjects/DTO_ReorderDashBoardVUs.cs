using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ReorderDashBoardVUs
    {
        public int dashBoardId { get; set; }
        public List<int> reportNormalVUIds { get; set; } = new List<int>();
        public List<int> summaryNormalVUIds { get; set; } = new List<int>();
    }
}
