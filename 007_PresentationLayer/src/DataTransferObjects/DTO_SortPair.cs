using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SortPair
    {
        public long? index { get; set; }
        public string value { get; set; }
    }
}
