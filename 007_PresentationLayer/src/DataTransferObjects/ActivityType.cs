namespace ValtaTo.CommonPlatform
{
    public enum ActivityType
    {
        None
    }
}
