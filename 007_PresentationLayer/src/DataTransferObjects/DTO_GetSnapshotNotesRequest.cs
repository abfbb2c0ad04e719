using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_GetSnapshotNotesRequest
    {
        public string SnapshotGuid { get; set; }
        public int VisualUnitId { get; set; }
    }
}
