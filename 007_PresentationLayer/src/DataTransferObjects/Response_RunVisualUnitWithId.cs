using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_RunVisualUnitWithId
    {
        public long DbTimeInMillisecs { get; set; }
        public DrillThruDP drilldownDP { get; set; }
        public bool IsEditAllowed { get; set; }
        public List<DTO_VisualUnitDetail> pastDrillThruVUD { get; set; }
        public ServiceResponse ServiceResponse { get; set; } = new ServiceResponse();
        public MessageStatus Status { get; set; } = new MessageStatus();
        public DateTime ts_whenrun { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
        public DTO_VisualUnit VisualUnit { get; set; }
        public DataSet VisualUnitData { get; set; }
        public string VisualUnitQuery { get; set; }
    }
}
