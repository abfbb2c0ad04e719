using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One change to a help request: who made it, what it was, and the field's old and new data.
    /// </summary>
    public class DTO_HelpRequestTransactionLogItem
    {
        public DTO_HelpRequestTransactionLogItem()
        {
        }

        public DTO_HelpRequestTransactionLogItem(int helpRequestId, int userId, string action, string details, string field, string oldData, string newData)
        {
            HelpRequestId = helpRequestId;
            UserId = userId;
            this.action = action;
            this.details = details;
            this.field = field;
            this.oldData = oldData;
            this.newData = newData;
        }

        public int HelpRequestId { get; set; }
        public int UserId { get; set; }
        public string action { get; set; }
        public string details { get; set; }
        public string field { get; set; }
        public string newData { get; set; }
        public string oldData { get; set; }
    }
}
