using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_EmailNotification
    {
        public string EmailAddress { get; set; }
        public string EmailSummaryReport { get; set; }
        public string ExternalUserEmail { get; set; }
        public string ExternalUserId { get; set; }
    }
}
