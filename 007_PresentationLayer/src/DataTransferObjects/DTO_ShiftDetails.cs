using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ShiftDetails
    {
        public string endDateTime { get; set; }
        public int requesterId { get; set; }
        public string startDateTime { get; set; }
    }
}
