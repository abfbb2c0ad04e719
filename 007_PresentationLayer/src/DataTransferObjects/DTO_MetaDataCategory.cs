using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataCategory
    {
        public string Category { get; set; }
        public bool Available { get; set; }
        public int _key { get; set; }
    }
}
