using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UserVisualUnit
    {
        public int _internal_vuid { get; set; }
        public DTO_VisualUnit basevu { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public string IncludeInEmail { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
        public Favourite MyFav { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
    }
}
