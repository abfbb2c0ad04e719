using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PatientLookupReq
    {
        public string AccessionNumber { get; set; }
        public string Context { get; set; }
        public int ContextKey { get; set; }
        public string lookupType { get; set; }
        public int PatientKey { get; set; }
        public string PatientMRN { get; set; }
    }
}
