using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DeleteUploadedFiles
    {
        public int ListenerId { get; set; }
        public int UploadFileId { get; set; }
    }
}
