using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_MetaDataBin
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Default { get; set; }
        public BinType BinType { get; set; }
        public HLDataType DataType { get; set; }
        public SqlDataType SqlDataType { get; set; }
        public string SqlColumnName { get; set; }
        public string SqlColumnText { get; set; }
        public string SqlGroupNumber { get; set; }
        public string FieldNameSuffix { get; set; }
        public SortOrder SortOrder { get; set; }
        public string CanDrillThru { get; set; }
    }
}
