using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataLoadProcess
    {
        public int Id { get; set; }
        public int ListenerId { get; set; }
        public long LoadNumber { get; set; }
        public DateTime? StartedOn { get; set; }
        public DateTime? EndedOn { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
