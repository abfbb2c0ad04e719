using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UserVisualUnit
    {
        public DTO_UserVisualUnit()
        {
        }

        public DTO_UserVisualUnit(DTO_VisualUnit visualUnit)
        {
            basevu = visualUnit;
            _internal_vuid = visualUnit.VisualUnitId;
            ViewerType = visualUnit.ViewerType;
        }

        public int _internal_vuid { get; set; }
        public DTO_VisualUnit basevu { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public string IncludeInEmail { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
        public int MyFav { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }

        public string ChartSettingsJson { set => ChartSettings = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ChartSettings>(value); }
        public string ChartSwitchJson { set => ChartSwitch = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ChartSwitch>(value); }
        public string TableSettingsJson { set => TableSettings = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_TableSettings>(value); }
    }
}
