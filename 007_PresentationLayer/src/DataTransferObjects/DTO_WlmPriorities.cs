using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_WlmPriorities
    {
        public int id { get; set; }
        public string priorityName { get; set; }
    }
}
