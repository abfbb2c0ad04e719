using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_VisualUnitDrillThruValue
    {
        public string FilterValue { get; set; }
        public int MetaDataBinId { get; set; }
        public int MetaDataId { get; set; }
    }
}
