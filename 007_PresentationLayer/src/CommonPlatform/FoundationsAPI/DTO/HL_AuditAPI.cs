/*
 * Audit record payload whose two constructors set -1 ids, empty strings, AuditType.None and the
 * local creation time; they differ only in IPAddress, which is either empty or the given source.
 */
namespace ValtaTo.CommonPlatform;

public class ApiDTO_Audit: ApiDTO {

    public int Id { get; set; }

    public int UserId { get; set; }

    public string? SessionId { get; set; }

    public string? IPAddress { get; set; }

    public DateTime AuditedOn { get; set; }

    public AuditType AuditType { get; set; }

    public string? AuditMessage { get; set; }


    public int fk_AutoTestRun { get; set; }


    public ApiDTO_Audit()
    {

        Id = -1;
        UserId = -1;
        SessionId = string.Empty;
        IPAddress = string.Empty;
        AuditedOn = DateTime.Now;
        AuditType = AuditType.None;
        AuditMessage = string.Empty;
        fk_AutoTestRun = -1;

    }

    /// <summary>
    /// Use this overload to record where the entry came from; fk_AutoTestRun stays -1 unless set
    /// later.
    /// </summary>
    public ApiDTO_Audit(string source)
    {

        Id = -1;
        UserId = -1;
        SessionId = string.Empty;
        IPAddress = source;
        AuditedOn = DateTime.Now;
        AuditType = AuditType.None;
        AuditMessage = string.Empty;
        fk_AutoTestRun = -1;

    }
}
