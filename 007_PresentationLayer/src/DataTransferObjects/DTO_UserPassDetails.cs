using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A password reset link: its guid (AppGUID), its user and when it expires.
    /// </summary>
    public class DTO_UserPassDetails
    {
        public string AppGUID { get; set; }
        public int UserId { get; set; }
        public string TimeId { get; set; }
        public DateTime ExpiresOn { get; set; }
    }
}
