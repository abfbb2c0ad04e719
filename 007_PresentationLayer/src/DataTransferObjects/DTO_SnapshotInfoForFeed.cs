using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_SnapshotInfoForFeed
    {
        public List<DTO_SnapshotForFeed> SnapshotsForFeed { get; set; } = new List<DTO_SnapshotForFeed>();
    }
}
