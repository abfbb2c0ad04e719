using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ToggleEmail
    {
        public string Toggle { get; set; }
        public int VisualUnitId { get; set; }
    }
}
