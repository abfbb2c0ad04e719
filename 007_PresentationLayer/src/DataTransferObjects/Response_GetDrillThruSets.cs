using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetDrillThruSets : ServiceResponse
    {
        public List<DTO_DrillThruSetForPresentation> DrillThruSets { get; set; } = new List<DTO_DrillThruSetForPresentation>();
    }
}
