using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetUploadedFiles : ServiceResponse
    {
        public List<DTO_UploadedFile> DTOListUploadedFiles { get; set; } = new List<DTO_UploadedFile>();
        public string UploadedFiles { get; set; }
    }
}
