using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A visual unit (a report or chart): its measures, dimensions and filters, and how it is shown.
    /// </summary>
    public class DTO_VisualUnit : ICloneable
    {
        public int VisualUnitId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string AppGUID { get; set; }
        public int UserId { get; set; }
        public int UpdatedByUserId { get; set; }
        public string CreatedByFullName { get; set; }
        public string UpdatedByFullName { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string CreatedOnString { get; set; }
        public string LastUpdatedOnString { get; set; }
        public int Available { get; set; }
        public string Deleted { get; set; }
        public string Preview { get; set; }
        public string AllowDrillThru { get; set; }
        public string IncludeInEmail { get; set; }
        public PrivacyLock PrivacyLock { get; set; }
        public int RefreshInterval { get; set; }
        public VisualUnitViewerType ViewerType { get; set; }
        public bool ViewerTypeChanged { get; set; }
        public List<VisualUnitViewerType> AvailableViewerTypes { get; set; } = new List<VisualUnitViewerType>();
        public string ChartVariationType { get; set; }
        public DTO_ChartSettings ChartSettings { get; set; }
        public DTO_ChartSwitch ChartSwitch { get; set; }
        public DTO_TableSettings TableSettings { get; set; }
        public List<DTO_ChartFilter> ChartFilter { get; set; } = new List<DTO_ChartFilter>();
        public List<DTO_VisualUnitDetail> MeasureList { get; set; } = new List<DTO_VisualUnitDetail>();
        public List<DTO_VisualUnitDetail> XAxisList { get; set; } = new List<DTO_VisualUnitDetail>();
        public List<DTO_VisualUnitDetail> YAxisList { get; set; } = new List<DTO_VisualUnitDetail>();
        public List<DTO_VisualUnitDetail> FilterableList { get; set; } = new List<DTO_VisualUnitDetail>();
        public List<DTO_VisualUnitDetail> __ANDORFilterableList { get; set; } = new List<DTO_VisualUnitDetail>();
        public string CustomSQL { get; set; }
        public string CustomDTSQL { get; set; }
        public bool BuildQuery { get; set; }
        public int DashBoardId { get; set; }
        public int DisplayOrder { get; set; }
        public bool AddedToFavourite { get; set; }
        public bool IsNewVu { get; set; }
        public bool IsEnabledAutoNavigation { get; set; }
        public int DrillthruPageSize { get; set; }
        public int TempVisualUnitId { get; set; }
        public int ForceRefresh { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int SortColumn { get; set; }
        public int SortOrder { get; set; }
        public string callerType { get; set; }

        public string ChartSettingsJson { set => ChartSettings = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ChartSettings>(value); }
        public string ChartSwitchJson { set => ChartSwitch = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ChartSwitch>(value); }
        public string TableSettingsJson { set => TableSettings = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_TableSettings>(value); }

        /// <summary>
        /// A copy whose lists of details are copies too, so that the copy's details can be changed alone.
        /// </summary>
        public object Clone()
        {
            DTO_VisualUnit copy = (DTO_VisualUnit)MemberwiseClone();
            copy.MeasureList = MeasureList?.Select(detail => (DTO_VisualUnitDetail)detail.Clone()).ToList();
            copy.XAxisList = XAxisList?.Select(detail => (DTO_VisualUnitDetail)detail.Clone()).ToList();
            copy.YAxisList = YAxisList?.Select(detail => (DTO_VisualUnitDetail)detail.Clone()).ToList();
            copy.FilterableList = FilterableList?.Select(detail => (DTO_VisualUnitDetail)detail.Clone()).ToList();
            copy.__ANDORFilterableList = __ANDORFilterableList?.Select(detail => (DTO_VisualUnitDetail)detail.Clone()).ToList();
            return copy;
        }
    }
}
