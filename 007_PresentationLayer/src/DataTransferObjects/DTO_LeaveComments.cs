using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_LeaveComments
    {
        public string Comment { get; set; }
        public int fk_RequestId { get; set; }
        public int Id { get; set; }
        public int PostedById { get; set; }
        public DateTime ts_CreationDateTime { get; set; }
        public int UserId { get; set; }
    }
}
