using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The browser a user signed in with.
    /// </summary>
    public class DTO_UserBrowserDetails
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserAgent { get; set; }
        public bool IsMobile { get; set; }
        public string ScreenResolution { get; set; }
        public long Fingerprint { get; set; }
        public string BrowserName { get; set; }
        public string Engine { get; set; }
        public int BrowserMajorVersion { get; set; }
        public string BrowserVersion { get; set; }
        public string OSName { get; set; }
        public string OSVersion { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
