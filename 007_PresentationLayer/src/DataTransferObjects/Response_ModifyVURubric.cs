using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_ModifyVURubric : ServiceResponse
    {
        public List<object> MessageResults { get; set; } = new List<object>();
        public int userRubricId { get; set; }
    }
}
