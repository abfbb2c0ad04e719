using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_ValidateClientGuids
    {
        public string CustomerGuid { get; set; }
        public string ListenerGuid { get; set; }
    }
}
