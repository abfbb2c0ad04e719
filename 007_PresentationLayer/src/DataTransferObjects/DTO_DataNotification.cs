using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataNotification
    {
        public DateTime CreatedOn { get; set; }
        public bool DeliveredToUser { get; set; }
        public int Id { get; set; }
        public bool ReadByUser { get; set; }
        public string TargetText { get; set; }
        public int UserId { get; set; }
    }
}
