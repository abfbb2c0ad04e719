using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Procedure
    {
        public string fieldname { get; set; }
        public string newkey { get; set; }
        public string patientkey { get; set; }
        public string procedureid { get; set; }
    }
}
