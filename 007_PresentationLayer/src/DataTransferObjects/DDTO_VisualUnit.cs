using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DDTO_VisualUnit
    {
        public List<DDTO_VisualUnitDetail> __ANDORFilterableList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public bool BuildQuery { get; set; }
        public string CustomDTSQL { get; set; }
        public string CustomSQL { get; set; }
        public List<DDTO_VisualUnitDetail> FilterableList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public int Id { get; set; }
        public List<DDTO_VisualUnitDetail> MeasureList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public string Name { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public List<DDTO_VisualUnitDetail> XAxisList { get; set; } = new List<DDTO_VisualUnitDetail>();
        public List<DDTO_VisualUnitDetail> YAxisList { get; set; } = new List<DDTO_VisualUnitDetail>();
    }
}
