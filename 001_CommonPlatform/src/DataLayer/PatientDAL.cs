using System.Collections.Generic;
using System.Data;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Patients and their procedures in the customer's data warehouse, read and written through its stored procedures.
    /// </summary>
    public class PatientDAL : BaseDAL
    {
        /// <summary>
        /// The patient's record: a first table naming each section (LookupType), then one table per section.
        /// </summary>
        public DataSet PatientLookup(string patientMRN, string accessionNumber, int patientKey, int contextKey, string context)
        {
            return Run("PatientLookup", new Dictionary<string, object> { { "PatientMRN", patientMRN }, { "AccessionNumber", accessionNumber },
                { "PatientKey", patientKey }, { "ContextKey", contextKey }, { "Context", context } });
        }

        public DataSet ProcedureAddFinancialTransaction(string patientMRN, string accessionNumber, string transactionType, int cptKey, int amount, string cptCode, string description)
        {
            return Run("ProcedureAddFinancialTransaction", new Dictionary<string, object> { { "PatientMRN", patientMRN }, { "AccessionNumber", accessionNumber },
                { "Type", transactionType }, { "CPTKey", cptKey }, { "Amount", amount }, { "CPTCode", cptCode }, { "Description", description } });
        }

        public DataSet AddCaseNote(DTO_CaseNote caseNote)
        {
            return Run("AddCaseNote", new Dictionary<string, object> { { "AccessionNumber", caseNote.accessionnumber }, { "PatientMRN", caseNote.patientMRN },
                { "CaseNoteType", caseNote.notetype }, { "Comment", caseNote.note }, { "ReviewedById", caseNote.whoid }, { "ReviewDateTime", caseNote.whenproper } });
        }

        /// <summary>
        /// Gives the procedure's field a new key; 1 when done.
        /// </summary>
        public int UpdatePatientProcedure(DTO_Procedure procedure, DTO_User userContext)
        {
            Run("UpdatePatientProcedure", new Dictionary<string, object> { { "PatientKey", procedure.patientkey }, { "ProcedureId", procedure.procedureid },
                { "FieldName", procedure.fieldname }, { "NewKey", procedure.newkey }, { "UserId", userContext.Id } });
            return 1;
        }

        public DataSet PatientTimeline(int patientKey, string startTime, string endTime)
        {
            return Run("PatientTimeline", new Dictionary<string, object> { { "PatientKey", patientKey }, { "StartTime", startTime }, { "EndTime", endTime } });
        }

        private static DataSet Run(string procedure, Dictionary<string, object> parameters)
        {
            return Query("EXEC [" + procedure + "] " + string.Join(", ", parameters.Keys.Select(key => "@" + key + " = @" + key)), parameters);
        }
    }
}
