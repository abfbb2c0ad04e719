using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SubFormField
    {
        public string FieldDataType { get; set; }
        public int FieldId { get; set; }
        public string FieldName { get; set; }
        public string FieldValue { get; set; }
    }
}
