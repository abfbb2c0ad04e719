using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_CreateVisualUnit
    {
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
        public int newVUId { get; set; }
    }
}
