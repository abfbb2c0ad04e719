using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_WlmModality
    {
        public int id { get; set; }
        public string modality { get; set; }
    }
}
