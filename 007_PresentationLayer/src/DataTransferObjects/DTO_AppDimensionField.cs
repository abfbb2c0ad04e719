using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One column of an app dimension's table, and how the editing screen treats it ("Y"/"N" flags).
    /// </summary>
    public class DTO_AppDimensionField
    {
        public long Id { get; set; }
        public long AppDimensionId { get; set; }
        public string FieldName { get; set; }
        public string FieldDescription { get; set; }
        public int FieldOrder { get; set; }
        public AppDimensionFieldType FieldType { get; set; }
        public string Available { get; set; }
        public string PrimaryKey { get; set; }
        public string ViewableInUI { get; set; }
        public string Editable { get; set; }
        public string Sortable { get; set; }
        public string AllowEmptyOrNullValue { get; set; }
        public string AllowDuplicates { get; set; }
        public string UpdateFilters { get; set; }
        public string Computed { get; set; }
        public string ComputeSQL { get; set; }
        public string ComputeSQLExt { get; set; }
        public string DefaultValue { get; set; }
        public string FetchSQL { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public List<DTO_AppDimensionFieldPulldown> PulldownValues { get; set; }
    }
}
