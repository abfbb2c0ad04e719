using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEngineFormSection
    {
        public List<object> instances { get; set; } = new List<object>();
        public string name { get; set; }
        public string sectionGroups { get; set; }
    }
}
