using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_ChartSwitch
    {
        public bool ApplySwitchValues { get; set; }
        public int CategoryMetaDataBinId { get; set; }
        public int CategoryMetaDataId { get; set; }
        public int FilterMetaDataBinId { get; set; }
        public int FilterMetaDataId { get; set; }
        public int SeriesMetaDataBinId { get; set; }
        public int SeriesMetaDataId { get; set; }
    }
}
