using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_HelpComment
    {
        public int? ALObjectId { get; set; }
        public DateTime CreatedOn { get; set; }
        public bool Deleted { get; set; }
        public string FirstName { get; set; }
        public int HelpRequestId { get; set; }
        public int Id { get; set; }
        public string LastName { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string Note { get; set; }
        public DTO_HelpComment noteData { get; set; }
        public string NoteGuid { get; set; }
        public NoteType noteType { get; set; }
        public int UserId { get; set; }
    }
}
