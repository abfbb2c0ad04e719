using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetDashBoardVisualUnits
    {
        public List<DTO_VisualUnit> ListDashBoardVUs { get; set; } = new List<DTO_VisualUnit>();
    }
}
