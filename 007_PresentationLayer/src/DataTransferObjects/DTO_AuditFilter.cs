using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// Which audit trail entries to list: a user, a period, words of the message, and a page.
    /// </summary>
    public class DTO_AuditFilter
    {
        public int AuditUser { get; set; } = -1;
        public DateTime? AuditFrom { get; set; }
        public DateTime? AuditTo { get; set; }
        public string AuditMessage { get; set; }
        public int PageNumber { get; set; } = 1;
        public int PageSize { get; set; } = 50;
    }
}
