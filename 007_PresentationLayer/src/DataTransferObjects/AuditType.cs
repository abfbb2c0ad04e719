namespace ValtaTo.CommonPlatform
{
    public enum AuditType
    {
        None
    }
}
