using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AP_StatCase
    {
        public int accessionnumber { get; set; }
        public int claimedbyuserid { get; set; }
        public string state { get; set; }
    }
}
