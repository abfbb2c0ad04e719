using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DDTO_AppDimensionField
    {
        public bool AllowDuplicates { get; set; }
        public bool AllowEmptyOrNullValue { get; set; }
        public bool Computed { get; set; }
        public string ComputedValue { get; set; }
        public string ComputedValueExt { get; set; }
        public DbType DataType { get; set; }
        public string DefaultValue { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string OldValue { get; set; }
        public bool UpdateFilters { get; set; }
        public string Value { get; set; }
    }
}
