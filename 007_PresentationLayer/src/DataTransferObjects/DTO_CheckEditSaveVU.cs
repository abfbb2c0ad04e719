using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_CheckEditSaveVU
    {
        public int allowPrivacyChange { get; set; }
        public int DashBoardsUsingVUs { get; set; }
        public List<DTO_VisualUnitDetail> MeasureList { get; set; } = new List<DTO_VisualUnitDetail>();
        public int UsersUsingVUs { get; set; }
    }
}
