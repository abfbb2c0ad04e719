using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_LeaveApplication
    {
        public int ApproverUserId { get; set; }
        public List<DTO_LeaveComments> Comments { get; set; } = new List<DTO_LeaveComments>();
        public int fk_DutyLocation { get; set; }
        public int fk_RequestStatus { get; set; }
        public int fk_VacationType { get; set; }
        public int Id { get; set; }
        public DateTime lastReadByCurrentUser { get; set; }
        public int ModifiedByUserId { get; set; }
        public int RequesterId { get; set; }
        public DateTime ts_CreationDateTime { get; set; }
        public DateTime ts_EndingDateTime { get; set; }
        public DateTime ts_ModificationDateTime { get; set; }
        public DateTime ts_StartingDateTime { get; set; }
        public int UserId { get; set; }
    }
}
