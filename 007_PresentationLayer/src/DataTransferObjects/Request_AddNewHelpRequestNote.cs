using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_AddNewHelpRequestNote
    {
        public int? ALObjectId { get; set; }
        public string attachmentGuid { get; set; }
        public int HelpRequestId { get; set; }
        public string Note { get; set; }
        public NoteType noteType { get; set; }
    }
}
