using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_TableSettings
    {
        public bool ApplySettings { get; set; }
        public bool ShowNullOrEmpty { get; set; }
        public bool ShowTableZeroValues { get; set; }
        public bool ShowGrandTotalCol { get; set; }
        public bool ShowGrandTotalRow { get; set; }
        public bool ShowGrandTotals { get; set; }
        public bool ShowRepeatedRows { get; set; }
        public bool ShowSubTotals { get; set; }
        public bool ShowTablePercentages { get; set; }
    }
}
