using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_BriefVisualUnitInfo
    {
        public string createdBy { get; set; }
        public DateTime createdOn { get; set; }
        public string description { get; set; }
        public int id { get; set; }
        public bool isSummary { get; set; }
        public DateTime lastUpdatedOn { get; set; }
        public string name { get; set; }
        public int privacyLock { get; set; }
        public int updatedByUserId { get; set; }
        public int userId { get; set; }
        public int viewerType { get; set; }
    }
}
