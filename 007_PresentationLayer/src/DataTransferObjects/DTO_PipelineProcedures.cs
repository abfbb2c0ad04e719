using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PipelineProcedures
    {
        public string ProcedureName { get; set; }
        public int ThreadDelay { get; set; }
    }
}
