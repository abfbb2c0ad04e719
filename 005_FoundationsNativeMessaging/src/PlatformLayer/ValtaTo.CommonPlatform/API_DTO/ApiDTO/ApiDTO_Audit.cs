/*
 * Audit record that starts Id, UserId and fk_AutoTestRun at -1, with AuditType.None and the
 * current local time. The parameterless constructor takes IPAddress from RemoteClientIpAddress,
 * which is thread-static, so it is empty unless the same thread set that value; the source
 * overload uses its argument instead.
 */
using System;

namespace ValtaTo.CommonPlatform
{
    public class ApiDTO_Audit: ApiDTO
    {
        /* ApplicationAuditTrail Model Level parameters */
        public int Id { get; set; }
        public int UserId { get; set; }
        public String SessionId { get; set; }
        public String IPAddress { get; set; }
        public DateTime AuditedOn { get; set; }
        public AuditType AuditType { get; set; }
        public String AuditMessage { get; set; }
        public int fk_AutoTestRun{ get; set; }

        public ApiDTO_Audit()
        {
            Id = -1;
            UserId = -1;
            SessionId = String.Empty;
            IPAddress = GlobalThreadStaticHandler.RemoteClientIpAddress != null ? GlobalThreadStaticHandler.RemoteClientIpAddress.ToString() : String.Empty;
            AuditedOn = DateTime.Now;
            AuditType = AuditType.None;
            AuditMessage = String.Empty;
            fk_AutoTestRun = -1;
        }

        public ApiDTO_Audit(String source)
        {
            Id = -1;
            UserId = -1;
            SessionId = String.Empty;
            IPAddress = source;
            AuditedOn = DateTime.Now;
            AuditType = AuditType.None;
            AuditMessage = String.Empty;
            fk_AutoTestRun = -1;
        }
    }
}
