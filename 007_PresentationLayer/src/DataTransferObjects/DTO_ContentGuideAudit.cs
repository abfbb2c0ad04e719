using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ContentGuideAudit
    {
        public DateTime AuditedOn { get; set; }
        public string AuditMessage { get; set; }
        public ContentGuideAuditType AuditType { get; set; }
        public string SessionId { get; set; }
        public string Source { get; set; }
        public string UserId { get; set; }
    }
}
