using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UploadFileDetails
    {
        public string CustomerGuid { get; set; }
        public byte[] FileInBytes { get; set; }
        public string FileName { get; set; }
        public string ListenerGuid { get; set; }
        public string secretkey { get; set; }
        public string token { get; set; }
    }
}
