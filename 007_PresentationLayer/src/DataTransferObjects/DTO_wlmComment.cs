using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_wlmComment
    {
        public string Age { get; set; }
        public DateTime? ts_creationDateTime { get; set; }
    }
}
