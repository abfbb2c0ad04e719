using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SnapshotNote_Details
    {
        public string actualCreatedOn { get; set; }
        public DateTime CreatedOn { get; set; }
        public string displayCreatedOn { get; set; }
        public string FirstName { get; set; }
        public int Id { get; set; }
        public string LastName { get; set; }
        public string Note { get; set; }
        public string NoteGuid { get; set; }
        public string SnapshotGuid { get; set; }
        public int UserId { get; set; }
        public int VisualUnitId { get; set; }
    }
}
