using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Locks
    {
        public DateTime ExpirationTime { get; set; }
        public string Fk_ObjectLocatorId { get; set; }
        public string Fk_TableName { get; set; }
        public DateTime LockedAt { get; set; }
        public int LockedById { get; set; }
        public string LockGuid { get; set; }
    }
}
