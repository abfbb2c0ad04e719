/*
 * Patient lookup request and response payloads. The request starts every key and identifier as
 * empty text and lookupType as "search". The response groups procedures, workflow, clinical,
 * staff, inventory and vital-sign rows, financial transactions and notes, along with the
 * transaction and note types allowed.
 */
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer;
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;
using DTO_FinancialTransaction = ValtaTo.DataTransferObjects.DTO_FinancialTransaction;
using DTO_CaseNote = ValtaTo.DataTransferObjects.DTO_CaseNote;

namespace ValtaTo.PresentationLayer
{
    public class PatientApiDTO_PatientLookupReq : ApiDTO
    {
        public string patientMRN { get; set; }
        public string accessionNumber { get; set; }
        public string patientKey { get; set; }
        public string contextKey { get; set; }
        public string context { get; set; }

        public string lookupType { get; set; }


        public PatientApiDTO_PatientLookupReq()
        {
            this.patientMRN = string.Empty;
            this.accessionNumber = string.Empty;
            this.patientKey = string.Empty;
            this.contextKey = string.Empty;
            this.lookupType = "search";
            this.context = string.Empty;
        }
    }

    /// <summary>
    /// Lookup result; only patientDataAsHtml is initialized, so every list and the other strings
    /// stay null until filled, and the integer keys start at 0.
    /// </summary>
    public class PatientApiDTO_PatientLookup : ApiDTO
    {
        public int patientkey { get; set; }
        public int contextkey { get; set; }
        public string patientDataAsHtml { get; set; }
        public string pt { get; set; }
        public List<int> procedurekeys { get; set; }
        /// <summary>
        /// Each of these lists holds rows as dictionaries that map a name to a dynamically typed
        /// value.
        /// </summary>
        public List<Dictionary<string, dynamic>> procedurelist { get; set; }
        public string procedures { get; set; }
        public List<Dictionary<string, dynamic>> workflow { get; set; }
        public List<Dictionary<string, dynamic>> clinical { get; set; }
        public List<Dictionary<string, dynamic>> staff { get; set; }
        public List<Dictionary<string, dynamic>> inventory { get; set; }
        public List<Dictionary<string, dynamic>> vitalsigns { get; set; }
        public List<string> allowedtransactiontypes { set; get; }

        public List<DTO_FinancialTransaction> ft { get; set; }

        public List<string> allowednotetypes { set; get; }

        public List<DTO_CaseNote> notes { get; set; }


        public PatientApiDTO_PatientLookup()
        {
            this.patientDataAsHtml = string.Empty;
        }
    }
}
