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
        public DTO_ChartSettings ChartSettings { get; set; } = new DTO_ChartSettings();
        public DTO_ChartSwitch ChartSwitch { get; set; } = new DTO_ChartSwitch();
        public string IncludeInEmail { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
        public int MyFav { get; set; }
        public DTO_TableSettings TableSettings { get; set; } = new DTO_TableSettings();
        public VisualUnitViewerType ViewerType { get; set; }

        // settings not stored read as empty ones
        public string ChartSettingsJson { set => ChartSettings = value == null ? new DTO_ChartSettings() : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ChartSettings>(value); }
        public string ChartSwitchJson { set => ChartSwitch = value == null ? new DTO_ChartSwitch() : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ChartSwitch>(value); }
        public string TableSettingsJson { set => TableSettings = value == null ? new DTO_TableSettings() : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_TableSettings>(value); }
    }
}
