using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEngineFormSchema
    {
        public string feature { get; set; }
        public string name { get; set; }
        public List<object> sections { get; set; } = new List<object>();
        public string titleBgColor { get; set; }
    }
}
