using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ExcelReport
    {
        public string FileName { get; set; }
        public Guid Guid { get; set; }
    }
}
