using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PrivacyLock
    {
        public string Label { get; set; }
        public int Value { get; set; }
    }
}
