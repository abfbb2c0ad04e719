using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_DeleteHelpNote
    {
        public int HelpRequestId { get; set; }
        public string NoteGuid { get; set; }
        public int NoteId { get; set; }
    }
}
