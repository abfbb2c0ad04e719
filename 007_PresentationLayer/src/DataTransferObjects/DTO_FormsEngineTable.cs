using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEngineTable : ValtaTo.CommonPlatform.ApiDTO
    {
        public int _key { get; set; }
        public string Value { get; set; }
        public string Value1 { get; set; }
    }
}
