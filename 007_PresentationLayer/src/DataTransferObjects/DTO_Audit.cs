using System;
using ValtaTo.CommonPlatform;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One entry of the audit trail.
    /// </summary>
    public class DTO_Audit
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string SessionId { get; set; }
        public AuditType AuditType { get; set; }
        public string AuditMessage { get; set; }
        public string IPAddress { get; set; }
        public DateTime AuditedOn { get; set; }
        public int fk_AutoTestRun { get; set; }
    }
}
