using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_WlmRequestType
    {
        public int id { get; set; }
        public string requestType { get; set; }
    }
}
