using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DeleteVisualUnit
    {
        public int DashBoardId { get; set; }
        public DeleteMode Mode { get; set; }
        public int privacyLock { get; set; }
        public int VisualUnitId { get; set; }
    }
}
