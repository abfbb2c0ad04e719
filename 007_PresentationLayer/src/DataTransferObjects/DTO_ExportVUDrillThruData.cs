using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ExportVUDrillThruData
    {
        public string fileGuid { get; set; }
        public int rowCount { get; set; }
    }
}
