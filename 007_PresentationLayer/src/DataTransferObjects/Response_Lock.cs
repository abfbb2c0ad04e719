using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_Lock
    {
        public DateTime ExpirationTime { get; set; }
        public string FactTable { get; set; }
        public DateTime LockedAt { get; set; }
        public int LockedById { get; set; }
        public string LockGuid { get; set; }
        public string RowId { get; set; }
    }
}
