using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataMapperTool
    {
        public int key { get; set; }
        public string StoredProc { get; set; }
        public int UserType { get; set; }
        public string Description { get; set; }
        public string HelpText { get; set; }
        public string Value { get; set; }
    }
}
