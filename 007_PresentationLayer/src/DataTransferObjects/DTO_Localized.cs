using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Localized
    {
        public int Id { get; set; }
        public string language { get; set; }
        public string translation { get; set; }
    }
}
