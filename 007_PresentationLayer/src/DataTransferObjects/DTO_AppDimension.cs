using System;
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AppDimension
    {
        public long Id { get; set; }
        public string Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TableName { get; set; }
        public string FilterSQL { get; set; }
        public string SortBySQL { get; set; }
        public bool Available { get; set; }
        public int AccessType { get; set; }
        public int DisplayRows { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }
        public DateTime LastUpdatedOn { get; set; }
    }
}
