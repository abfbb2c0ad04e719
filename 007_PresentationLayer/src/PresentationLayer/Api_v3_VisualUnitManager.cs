/*
 * Visual unit payloads. VisualUnitApiDTO_VisualUnit describes a visual unit's settings, its axis,
 * measure and filter lists, and its audit fields. It can be built empty with defaults or copied
 * field by field from a DTO_VisualUnit, and it holds a run result privately, stored through
 * SetResult and read back through GetResult. RunVisualUnitWithId_VisualUnit is the output of
 * running a visual unit: rendered HTML, paging counts, chart data, filters, and sort and
 * drill-through lists, with every list and nested settings object created in its constructor.
 */
using System;
using System.Collections.Generic;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace ValtaTo.PresentationLayer;

public class VisualUnitApiDTO_VisualUnit : ApiDTO
{
    public int VisualUnitId { get; set; }
    public int WorkspaceId { get; set; }
    public int TempVisualUnitId { get; set; }
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public int SortColumn { get; set; }
    public int SortOrder { get; set; }
    public bool ViewerTypeChanged { get; set; }
    public int ForceRefresh { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public Helper.VisualUnitViewerType ViewerType { get; set; }
    public bool IsEnabledAutoNavigation { get; set; }
    private int _viewerType;
    /// <summary>
    /// Setting this stores the raw int and also sets ViewerType by parsing it with
    /// Helper.EnumParse, which keeps the two in step; setting ViewerType directly does not update
    /// _viewerType.
    /// </summary>
    private int ViewerTypeConv
    {
        get { return _viewerType; }
        set
        {
            _viewerType = value;
            ViewerType = Helper.EnumParse<Helper.VisualUnitViewerType>(_viewerType);
        }
    }
    /// <summary>
    /// Not set by the parameterless constructor, so it stays null unless copied from a
    /// DTO_VisualUnit.
    /// </summary>
    public List<Helper.VisualUnitViewerType> AvailableViewerTypes { get; set; }
    public string ChartVariationType { get; set; }
    public string Preview { get; set; }
    public int RefreshInterval { get; set; }
    public Helper.PrivacyLock PrivacyLock { get; set; }
    public int UserId { get; set; }
    public string CreatedByFullName { get; set; }
    public string CreatedOnString { get; set; }
    public string LastUpdatedOnString { get; set; }
    public string UpdatedByFullName { get; set; }
    public int UpdatedByUserId { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime LastUpdatedOn { get; set; }
    public string AppGUID { get; set; }
    /// <summary>
    /// Deleted, Preview, AllowDrillThru and IncludeInEmail are string flags, and the parameterless
    /// constructor sets each of them to "N".
    /// </summary>
    public string Deleted { get; set; }
    public int Available { get; set; }
    public List<DTO_ChartFilter> ChartFilter { get; set; }
    public DTO_ChartSettings ChartSettings { get; set; }
    public DTO_ChartSwitch ChartSwitch { get; set; }
    public DTO_TableSettings TableSettings { get; set; }
    public List<DTO_VisualUnitDetail> MeasureList { get; set; }
    public List<DTO_VisualUnitDetail> FilterableList { get; set; }
    public List<DTO_VisualUnitDetail> __ANDORFilterableList { get; set; }
    public List<DTO_VisualUnitDetail> XAxisList { get; set; }
    public List<DTO_VisualUnitDetail> YAxisList { get; set; }
    public string AllowDrillThru { get; set; }
    public string CustomSQL { get; set; }
    public string CustomDTSQL { get; set; }

    /// <summary>
    /// Private, so it is reachable only through SetResult and GetResult and is not among the public
    /// properties.
    /// </summary>
    private DDTO_RunVisualUnitResult __hiddenresultset { get; set; }
    public bool AddedToFavourite { get; set; }
    public string IncludeInEmail { get; set; }
    public string callerType { get; set; }

    /// <summary>
    /// Defaults to 10 in the parameterless constructor, the same as the pageSize default of
    /// RunVisualUnitWithId_VisualUnit.
    /// </summary>
    public int DrillthruPageSize { get; set; }

    /// <summary>
    /// Fills every list and settings object with a new instance so callers can add to them without
    /// null checks. User ids start at -1, both dates at the local construction time, ViewerType at
    /// list_view and PrivacyLock at metadata.
    /// </summary>
    public VisualUnitApiDTO_VisualUnit():base()
    {
        Name = string.Empty;
        Description = string.Empty;
        AddedToFavourite = false;
        ViewerType = Helper.VisualUnitViewerType.list_view;
        RefreshInterval = 0;
        PrivacyLock = Helper.PrivacyLock.metadata;
        UserId = -1;
        UpdatedByUserId = -1;
        CreatedByFullName = string.Empty;
        UpdatedByFullName = string.Empty;
        LastUpdatedOnString = string.Empty;
        CreatedOnString = string.Empty;
        CreatedOn = DateTime.Now;
        LastUpdatedOn = DateTime.Now;
        // AppGUID, CustomSQL and CustomDTSQL start null, unlike Name and Description, which start
        // empty.
        AppGUID = null;
        Deleted = "N";
        Preview = "N";
        MeasureList = new List<DTO_VisualUnitDetail>();
        FilterableList = new List<DTO_VisualUnitDetail>();
        __ANDORFilterableList = new List<DTO_VisualUnitDetail>();
        XAxisList = new List<DTO_VisualUnitDetail>();
        YAxisList = new List<DTO_VisualUnitDetail>();
        AllowDrillThru = "N";
        CustomSQL = null;
        CustomDTSQL = null;
        ChartFilter = new List<DTO_ChartFilter>();
        TableSettings = new DTO_TableSettings();
        ChartSettings = new DTO_ChartSettings();
        ChartSwitch = new DTO_ChartSwitch();
        IncludeInEmail = "N";
        ChartFilter = new List<DTO_ChartFilter>();
        DrillthruPageSize = 10;
    }
    /// <summary>
    /// Stores the result by reference and replaces any earlier one; GetResult returns null until
    /// this is called.
    /// </summary>
    public void SetResult(DDTO_RunVisualUnitResult r)
    {
        __hiddenresultset = r;
    }
    public DDTO_RunVisualUnitResult GetResult()
    {
        return __hiddenresultset;
    }

    /// <summary>
    /// Copies the source's members one by one, so the caller must pass a non-null DTO_VisualUnit.
    /// Members not mapped here keep C# defaults, not the parameterless constructor's values:
    /// DrillthruPageSize is 0 instead of 10, WorkspaceId is 0, IsEnabledAutoNavigation is false,
    /// callerType is null and there is no stored result.
    /// </summary>
    public VisualUnitApiDTO_VisualUnit(DTO_VisualUnit dtoVisualUnit)
    {
        Description = dtoVisualUnit.Description;
        Name = dtoVisualUnit.Name;
        UserId = dtoVisualUnit.UserId;
        VisualUnitId = dtoVisualUnit.VisualUnitId;
        AddedToFavourite = dtoVisualUnit.AddedToFavourite;
        AllowDrillThru = dtoVisualUnit.AllowDrillThru;
        AppGUID = dtoVisualUnit.AppGUID;
        Available = dtoVisualUnit.Available;
        AvailableViewerTypes = dtoVisualUnit.AvailableViewerTypes;
        // Lists are taken as the source returns them, so a null list in the source stays null here
        // instead of becoming empty.
        XAxisList = dtoVisualUnit.XAxisList;
        YAxisList = dtoVisualUnit.YAxisList;
        __ANDORFilterableList = dtoVisualUnit.__ANDORFilterableList;
        ChartFilter = dtoVisualUnit.ChartFilter;
        TableSettings = dtoVisualUnit.TableSettings;
        ChartSettings = dtoVisualUnit.ChartSettings;
        ChartSwitch = dtoVisualUnit.ChartSwitch;
        ChartVariationType = dtoVisualUnit.ChartVariationType;
        CreatedOn = dtoVisualUnit.CreatedOn;
        LastUpdatedOnString = dtoVisualUnit.LastUpdatedOnString;
        CreatedOnString = dtoVisualUnit.CreatedOnString;
        CustomDTSQL = dtoVisualUnit.CustomDTSQL;
        CustomSQL = dtoVisualUnit.CustomSQL;
        SortColumn = dtoVisualUnit.SortColumn;
        SortOrder = dtoVisualUnit.SortOrder;
        Deleted = dtoVisualUnit.Deleted;
        CreatedByFullName = dtoVisualUnit.CreatedByFullName;
        UpdatedByFullName = dtoVisualUnit.UpdatedByFullName;
        FilterableList = dtoVisualUnit.FilterableList;
        ForceRefresh = dtoVisualUnit.ForceRefresh;
        LastUpdatedOn = dtoVisualUnit.LastUpdatedOn;
        IncludeInEmail = dtoVisualUnit.IncludeInEmail;
        MeasureList = dtoVisualUnit.MeasureList;
        PageNumber = dtoVisualUnit.PageNumber;
        PageSize = dtoVisualUnit.PageSize;
        Preview = dtoVisualUnit.Preview;
        PrivacyLock = dtoVisualUnit.PrivacyLock;
        RefreshInterval = dtoVisualUnit.RefreshInterval;
        TempVisualUnitId = dtoVisualUnit.TempVisualUnitId;
        UpdatedByUserId = dtoVisualUnit.UpdatedByUserId;
        // ViewerType is assigned directly, so _viewerType stays 0 and does not follow it.
        ViewerType= dtoVisualUnit.ViewerType;
        ViewerTypeChanged = dtoVisualUnit.ViewerTypeChanged;
    }
}

public class RunVisualUnitWithId_VisualUnit : ApiDTO
{
    public DTO_VisualUnit vuDetails { get; set; }
    public string dataDisplayAsHtml { get; set; }
    public string actionsDisplayAsHtml { get; set; }
    public string paramsActionsDisplayAsHtml { get; set; }
    public int totalRows { get; set; }
    public Helper.VisualUnitViewerType viewerType { get; set; }
    public int pageNumber { get; set; }
    public int pageSize { get; set; }
    public int totalPages { get; set; }
    public bool isSingleVU { get; set; }
    public string chartVariationType { get; set; }
    public List<Helper.VisualUnitViewerType> availableChartTypes { get; set; }
    /// <summary>
    /// DrillThruDP is the FoundationsResponse type brought in by the using alias, not a type of
    /// this namespace.
    /// </summary>
    public List<DrillThruDP> drillThruDPList { get; set; }
    public List<DTO_SortColDP> sortColumnList { get; set; }
    public string sortColumn { get; set; }
    public string sortOrder { get; set; }
    public DTO_TableSettings tableSettings { get; set; }
    public string sqlString { get; set; }
    public bool IsEditAllowed { get; set; }
    public string reportData { get; set; }
    public bool displayChart { get; set; }
    /// <summary>
    /// chartData starts as a new ChartData even though displayChart starts false.
    /// </summary>
    public FoundationsResponse.ChartData chartData { get; set; }
    public string exportChartFullUrl { get; set; }
    public string maxCategoriesMessage { get; set; }
    public List<FoundationsRequest.ChartFilter> filterList { get; set; }
    public string filterListAsHtml { get; set; }
    public DTO_ChartSwitch chartSwitch { get; set; }
    public DTO_ChartSettings chartSettings { get; set; }
    public bool isHeatmap { get; set; }
    public List<double> heatmapRange { get; set; }
    public bool enable3dView { get; set; }
    public string errorMessage { get; set; }
    public bool IsVUExistAsSingleValueReport { get; set; }
    /// <summary>
    /// Paging starts as one page of size 10, on page 1, with no rows, so a response without data
    /// still reports a page count of 1.
    /// </summary>
    public RunVisualUnitWithId_VisualUnit() : base()
    {
        // vuDetails starts as an empty DTO_VisualUnit rather than null.
        vuDetails = new DTO_VisualUnit();
        dataDisplayAsHtml = string.Empty;
        actionsDisplayAsHtml = string.Empty;
        paramsActionsDisplayAsHtml = string.Empty;
        totalRows = 0;
        viewerType = Helper.VisualUnitViewerType.list_view;
        pageNumber = 1;
        pageSize = 10;
        totalPages = 1;
        isSingleVU = false;
        chartVariationType = string.Empty;
        availableChartTypes = new List<Helper.VisualUnitViewerType>();
        drillThruDPList = new List<DrillThruDP>();
        sortColumnList = new List<DTO_SortColDP>();
        sortColumn = string.Empty;
        sortOrder = string.Empty;
        sqlString = string.Empty;
        tableSettings = new DTO_TableSettings();
        IsEditAllowed = false;
        displayChart = false;
        chartData = new FoundationsResponse.ChartData();
        exportChartFullUrl = string.Empty;
        maxCategoriesMessage = string.Empty;
        filterList = new List<FoundationsRequest.ChartFilter>();
        filterListAsHtml = string.Empty;
        chartSwitch = new DTO_ChartSwitch();
        chartSettings = new DTO_ChartSettings();
        isHeatmap = false;
        heatmapRange = new List<double>();
        enable3dView = false;
        // errorMessage starts empty, so an empty string here means no error was set.
        errorMessage = string.Empty;
        IsVUExistAsSingleValueReport = false;
    }
}
