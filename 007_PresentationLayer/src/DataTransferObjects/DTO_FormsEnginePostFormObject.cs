using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_FormsEnginePostFormObject
    {
        public string btnClicked { get; set; }
        public string commentHighlight { get; set; }
        public string dataObjectId { get; set; }
        public string formComment { get; set; }
        public List<DTO_FormField> formFields { get; set; }
        public string formLockGuid { get; set; }
        public DTO_FormsEngineForm formMetadata { get; set; }
        public string formName { get; set; }
        public string formStatus { get; set; }
        public string formStatusVal { get; set; }
        public int userId { get; set; }
        public string workflowProcName { get; set; }
    }
}
