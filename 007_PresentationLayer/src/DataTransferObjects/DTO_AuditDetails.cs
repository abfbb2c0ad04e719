using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An audit trail entry as the audit screen lists it.
    /// </summary>
    public class DTO_AuditDetails
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string AuditType { get; set; }
        public string AuditMessage { get; set; }
        public DateTime AuditedOn { get; set; }
    }
}
