using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_GetVisualUnitsList
    {
        public string searchstring { get; set; }
        public int signedInUserId { get; set; }
        public UserType signedInUserType { get; set; }
    }
}
