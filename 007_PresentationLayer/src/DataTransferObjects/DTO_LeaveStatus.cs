using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_LeaveStatus
    {
        public int _key { get; set; }
        public string FriendlyName { get; set; }
        public string Label { get; set; }
        public string Showifinstate { get; set; }
        public string ShowOnFormType { get; set; }
    }
}
