using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_NTSPCaseNote
    {
        public string CaseId { get; set; }
        public bool ExamCompleted { get; set; }
        public int Id { get; set; }
        public string Note { get; set; }
        public string NoteType { get; set; }
        public int PostedByUserId { get; set; }
        public DateTime ts_CreationDateTime { get; set; }
        public string tzCode { get; set; }
    }
}
