using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_GetHelpRequestNotes
    {
        public int HelpRequestId { get; set; }
    }
}
