using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_CaseNote
    {
        public string accessionnumber { get; set; }
        public string note { get; set; }
        public string notetype { get; set; }
        public string patientMRN { get; set; }
        public string when { get; set; }
        public DateTime whenproper { get; set; }
        public string who { get; set; }
        public int whoid { get; set; }
    }
}
