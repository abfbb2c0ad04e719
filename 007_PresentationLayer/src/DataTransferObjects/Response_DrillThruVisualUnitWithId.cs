using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_DrillThruVisualUnitWithId
    {
        public DataSet DrillThruData { get; set; }
        public string DrillthruQuery { get; set; }
        public List<HLDataType> sequenceColumn_DataTypes { get; set; }
        public List<string> sequenceColumn_emptycolors { get; set; }
        public List<string> sequenceColumn_JavascriptTarget { get; set; }
        public string sortColumns { get; set; }
    }
}
