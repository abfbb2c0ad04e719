using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_HelpRequest
    {
        public int? actual_hours { get; set; }
        public DateTime? actualCompletionDate { get; set; }
        public int assignedTo { get; set; }
        public string[] attachmentGuids { get; set; }
        public string[] attachmentNotes { get; set; }
        public DateTime createdOn { get; set; }
        public int CreatorId { get; set; }
        public DateTime CurrTime { get; set; }
        public string Description { get; set; }
        public DateTime? estimatedCompletion { get; set; }
        public int? estimatedHours { get; set; }
        public string FirstName { get; set; }
        public int functionalArea { get; set; }
        public string helpRequestGuid { get; set; }
        public int Id { get; set; }
        public string LastName { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
        public int? percentage_completion { get; set; }
        public RequestPriority priority { get; set; }
        public int status { get; set; }
        public string Subject { get; set; }
        public int typeOfRequest { get; set; }
    }
}
