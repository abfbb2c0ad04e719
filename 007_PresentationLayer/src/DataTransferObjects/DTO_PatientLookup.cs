using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PatientLookup
    {
        public List<object> allowedfttypes { get; set; } = new List<object>();
        public string ft { get; set; }
        public DataSet PatientData { get; set; }
        public string ptnotes { get; set; }
    }
}
