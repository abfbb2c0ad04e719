namespace ValtaTo.Utilities
{
    public static class GeneralHelper
    {
        /// <summary>
        /// The parts of the platform that write to the trace log.
        /// </summary>
        public enum FoundationsSubsystems
        {
            Platform,
            EmailNotification
        }
    }
}
