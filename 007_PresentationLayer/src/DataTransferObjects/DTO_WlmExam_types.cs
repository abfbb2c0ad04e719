using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_WlmExam_types
    {
        public string examTypeName { get; set; }
        public int id { get; set; }
    }
}
