using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SnapShot
    {
        public DateTime CreatedOn { get; set; }
        public string FirstName { get; set; }
        public int Id { get; set; }
        public string LastName { get; set; }
        public string RequestGuid { get; set; }
        public string SnapshotGuid { get; set; }
    }
}
