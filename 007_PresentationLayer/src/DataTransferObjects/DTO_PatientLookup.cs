using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PatientLookup
    {
        public List<string> allowedfttypes { get; set; } = new List<string>();
        public List<DTO_FinancialTransaction> ft { get; set; } = new List<DTO_FinancialTransaction>();
        public DataSet PatientData { get; set; }
        public List<DTO_CaseNote> ptnotes { get; set; } = new List<DTO_CaseNote>();
    }
}
