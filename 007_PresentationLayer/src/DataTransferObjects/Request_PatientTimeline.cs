using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_PatientTimeline
    {
        public int ContextKey { get; set; }
        public string endTime { get; set; }
        public int PatientKey { get; set; }
        public string startTime { get; set; }
    }
}
