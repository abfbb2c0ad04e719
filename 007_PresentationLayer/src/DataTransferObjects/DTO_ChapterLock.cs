using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Who holds a guide chapter for editing (no one when LockedBy is null), since when, and when they were last active (UTC).
    /// </summary>
    public class DTO_ChapterLock
    {
        public int ChapterId { get; set; }
        public DateTime? LastActivityAt { get; set; }
        public DateTime? LockedAt { get; set; }
        public string LockedBy { get; set; }

        /// <summary>
        /// No activity within the minutes given.
        /// </summary>
        public bool IsExpired(int minutes) => LastActivityAt == null || LastActivityAt.Value < DateTime.UtcNow.AddMinutes(-minutes);

        public bool IsLocked(int minutes) => LockedBy != null && !IsExpired(minutes);
    }
}
