using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_keyValues
    {
        public string action { get; set; }
        public object data { get; set; }
        public bool isDataMapper { get; set; }
        public int key { get; set; }
        public int userId { get; set; }
        public string value { get; set; }
    }
}
