namespace ValtaTo.CommonPlatform
{
    public enum ActivityType
    {
        None,
        Unknown,
        AUDIT_TRAIL,
        PACS_Order_launch,
        PACS_Order_close,
        PACS_Viewer_shutdown
    }
}
