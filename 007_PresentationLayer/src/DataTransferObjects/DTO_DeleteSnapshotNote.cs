using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DeleteSnapshotNote
    {
        public string noteGuid { get; set; }
        public string snapshotGuid { get; set; }
        public int visualUnitId { get; set; }
    }
}
