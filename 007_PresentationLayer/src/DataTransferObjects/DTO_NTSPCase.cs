using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_NTSPCase
    {
        public string CaseId { get; set; }
        public int fk_ConsultService { get; set; }
        public int fk_FollowUp { get; set; }
        public string ParentCaseId { get; set; }
        public List<DTO_NTSPCaseNote> ProviderCaseNotes { get; set; } = new List<DTO_NTSPCaseNote>();
    }
}
