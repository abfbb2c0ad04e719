using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DDTO_RunVisualUnitResult
    {
        public int DbTimeInMillisecs { get; set; }
        public List<HLDataType> DrillThruColumns_DataTypes { get; set; }
        public List<string> DrillThruColumns_EmptyColor { get; set; }
        public List<string> DrillThruColumns_JavascriptTarget { get; set; }
        public bool FilterEmpty { get; set; }
        public string SearchString { get; set; }
        public string SortColumns { get; set; }
        public string SqlString { get; set; }
        public DataSet VisualUnitData { get; set; }
        public string VURunMessage { get; set; }
    }
}
