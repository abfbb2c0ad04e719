using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_UploadFile
    {
        public int ListenerId { get; set; }
        public string OriginalFileName { get; set; }
    }
}
