using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ChapterLock
    {
        public int ChapterId { get; set; }
        public DateTime LastActivityAt { get; set; }
        public DateTime LockedAt { get; set; }
        public string LockedBy { get; set; }
    }
}
