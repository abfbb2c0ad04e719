using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Dimension
    {
        public int KeyValue { get; set; }
        public string ETLMatchValue { get; set; }
        public string FriendlyName { get; set; }
        public string CernerSitePrefix { get; set; }
        public bool IsCerner { get; set; }
        public bool Available { get; set; }
        public int ETLOutputKey { get; set; }
    }
}
