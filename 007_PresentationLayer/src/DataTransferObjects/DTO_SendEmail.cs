using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SendEmail
    {
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
