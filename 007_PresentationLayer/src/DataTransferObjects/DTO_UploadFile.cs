using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UploadFile
    {
        public int ListenerId { get; set; }
        public string LoadFileName { get; set; }
        public DateTime OriginalFileModifiedDate { get; set; }
        public string OriginalFileName { get; set; }
        public int UserId { get; set; }
    }
}
