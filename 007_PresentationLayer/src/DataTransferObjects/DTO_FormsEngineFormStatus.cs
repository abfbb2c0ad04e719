using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEngineFormStatus
    {
        public bool buttonClickAudit { get; set; }
        public string commentHighLight { get; set; }
        public string dataObjectId { get; set; }
        public string formComment { get; set; }
        public string formStatus { get; set; }
        public string formStatusVal { get; set; }
        public DTO_User formUser { get; set; }
        public bool isReadOnly { get; set; }
        public string workflowProcName { get; set; }
    }
}
