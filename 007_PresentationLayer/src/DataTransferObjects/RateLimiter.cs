using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects.RateLimiterDTO
{
    /// <summary>
    /// How many requests a caller may make to a route within a window (bound from FoundationsAppSettings): the defaults,
    /// and the routes that have their own; a limit or window of 0 turns the default off.
    /// </summary>
    public class RateLimiter
    {
        public int DefaultPermitLimit { get; set; }
        public int DefaultWindowMinutes { get; set; }
        public List<RateLimiterRoute> CustomRoutes { get; set; } = new List<RateLimiterRoute>();
    }

    public class RateLimiterRoute
    {
        public string Route { get; set; }
        public string ApiMethod { get; set; }
        public int PermitLimit { get; set; }
        public int WindowMinutes { get; set; }
    }
}
