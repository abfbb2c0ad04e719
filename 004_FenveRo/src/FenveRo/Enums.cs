namespace ValtaTo.Utilities
{
    /// <summary>
    /// Names the trace log files its entries by: the category of the part that writes them.
    /// </summary>
    public static class Enums
    {
        public static class LoggingConstants
        {
            public enum Category
            {
                Platform
            }
        }
    }
}
