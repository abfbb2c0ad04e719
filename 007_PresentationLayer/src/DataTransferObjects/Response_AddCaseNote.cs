using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_AddCaseNote : ServiceResponse
    {
        public List<DTO_CaseNote> cnlist { get; set; } = new List<DTO_CaseNote>();
    }
}
