using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_PatientLookupResponse
    {
        public List<string> allowednotetypes { get; set; } = new List<string>();
        public List<string> allowedtransactiontypes { get; set; } = new List<string>();
        public DataTable clinical { get; set; }
        public int contextkey { get; set; }
        public List<DTO_FinancialTransaction> ft { get; set; } = new List<DTO_FinancialTransaction>();
        public DataTable inventory { get; set; }
        public List<DTO_CaseNote> notes { get; set; } = new List<DTO_CaseNote>();
        public string patientDataAsHtml { get; set; }
        public int patientkey { get; set; }
        public DataTable procedurelist { get; set; }
        public string procedures { get; set; }
        public string pt { get; set; }
        public DataTable staff { get; set; }
        public DataTable vitalsigns { get; set; }
        public DataTable workflow { get; set; }
    }
}
