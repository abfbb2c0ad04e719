using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ViewUploadedFiles
    {
        public int fileCount { get; set; }
        public List<DTO_UploadedFileDetails> FileDetails { get; set; } = new List<DTO_UploadedFileDetails>();
    }
}
