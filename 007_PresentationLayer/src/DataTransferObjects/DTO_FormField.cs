using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormField
    {
        public string FieldDatatype { get; set; }
        public int FieldId { get; set; }
        public List<int> FieldIndex { get; set; } = new List<int>();
        public List<string> FieldName { get; set; } = new List<string>();
        public string FieldOutputType { get; set; }
        public List<string> FieldValue { get; set; } = new List<string>();
    }
}
