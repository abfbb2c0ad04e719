using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataFactGroup
    {
        public string FactGroupName { get; set; }
        public bool Available { get; set; }
        public int _key { get; set; }
    }
}
