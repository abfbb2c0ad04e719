using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_NewNotification
    {
        public NotificationAction Action { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ExpiredBy { get; set; }
        public string IncludeInEmail { get; set; }
        public int IssuerId { get; set; }
        public string IssuerName { get; set; }
        public string Message { get; set; }
        public int ObjectId { get; set; }
        public NotificationObjectType ObjectType { get; set; }
        public int RecipientId { get; set; }
        public NotificationRecipientType RecipientType { get; set; }
        public DateTime UpdatedOn { get; set; }
    }
}
