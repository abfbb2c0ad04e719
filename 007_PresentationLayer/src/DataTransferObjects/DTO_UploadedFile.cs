using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UploadedFile
    {
        public string EndedOn { get; set; }
        public int FileNumber { get; set; }
        public string LoadFileName { get; set; }
        public string OriginalFileName { get; set; }
        public int ProcessId { get; set; }
        public string StartedOn { get; set; }
        public string Status { get; set; }
        public string UploadedByUser { get; set; }
        public string UploadedOn { get; set; }
        public int UploadFileId { get; set; }
        public int UserId { get; set; }
    }
}
