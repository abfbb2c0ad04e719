/*
 * Defines the response objects sent back to the client after a visual unit runs as a paged table,
 * as a parameterised table or as a chart. Every response derives from ClientDtoResponse, which
 * carries the status, the message, the user context and the database timing. The derived
 * constructors pre-fill strings with empty values and collections with empty lists, so code that
 * fills a response can append without creating those lists first. Chart responses carry a
 * ChartData tree of axes and series. Table cells and chart points can carry a DrillThruDP, which
 * records the measure, the detail, the visual unit ids and the dimension values behind a
 * drill-through.
 */
namespace ValtaTo.BusinessLayer.Utils.FoundationsResponse
{
    using ValtaTo.DataTransferObjects;
    using static ValtaTo.Utilities.Helper;
    using System.Collections.Generic;

    #region "DTO Client Response"

    /// <summary>
    /// Abstract base for every client response. Derived constructors run this constructor first, so
    /// each response starts in the success state with an empty message. SignedInUserId, userContext
    /// and DbTimeInMillisecs are not set here, so they stay 0 or null until the handler assigns
    /// them.
    /// </summary>
    public abstract class ClientDtoResponse
    {
        public OperationStatusCode statusCode { get; set; }
        public MessageStatus status { get; set; }
        public int SignedInUserId { get; set; }
        public string displayMessage { get; set; }

        /// <summary>
        /// user user context 
        /// </summary>
        public DTO_User userContext { get; set; }

        //
        // Total DB time in ms to process the request
        //
        public long DbTimeInMillisecs { get; set; }
        public ClientDtoResponse()
        {
            // Success is the starting value, so a handler that never touches statusCode reports
            // success; a failure path must overwrite this value explicitly.
            statusCode = OperationStatusCode.Success;
            status = new MessageStatus();
            displayMessage = string.Empty;
        }
    }

    #endregion



    #region "DTO_VisulUnit"

    /*
     * VU details after VUID is saved in the DB
     *      "vuId": "=379", "pageNumber": "1", "pageSize": "10"
     */
    public class RunVisualUnitWithId : ClientDtoResponse
    {
        /// <summary>
        /// Starts as a new, empty DTO_VisualUnit rather than null, so callers can read or fill its
        /// members directly.
        /// </summary>
        public DTO_VisualUnit vuDetails { get; set; }
        public string dataDisplayAsHtml { get; set; }
        public string actionsDisplayAsHtml { get; set; }
        public string paramsActionsDisplayAsHtml { get; set; }
        public int totalRows { get; set; }
        /// <summary>
        /// Defaults to Dynaminc_Table, because this response describes tabular output.
        /// </summary>
        public VisualUnitViewerType viewerType { get; set; }
        /// <summary>
        /// The defaults of page 1, 10 rows per page and 1 total page match totalRows of 0, so an
        /// unfilled response still describes one empty page.
        /// </summary>
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public int totalPages { get; set; }
        public bool isSingleVU { get; set; }
        public string chartVariationType { get; set; }
        public List<VisualUnitViewerType> availableChartTypes { get; set; }
        public List<DrillThruDP> drillThruDPList { get; set; }
        public List<SortColDP> sortColumnList { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        public DTO_TableSettings tableSettings { get; set; }

        /// <summary>
        /// Unlike the strings above, the constructor never assigns sqlString and reportData, so
        /// they stay null until a handler sets them.
        /// </summary>
        public string sqlString { get; set; }
        public bool IsEditAllowed { get; set; }
        public string reportData { get; set; }
        public bool ShowTablePercentages { get; set; }

        public int SnapshotCount { get; set; }

        /// <summary>
        /// The constructor leaves drilldownDP, drillThruDP and pastDrillThruVUD null. A reader must
        /// check them before dereferencing.
        /// </summary>
        public DrillThruDP drilldownDP { get; set; }
        public DrillThruDP drillThruDP { get; set; }

        public List<DTO_VisualUnitDetail> pastDrillThruVUD { get; set; }

        /// <summary>
        /// Pre-fills every list, string and nested object except the members noted above, which the
        /// constructor leaves null.
        /// </summary>
        public RunVisualUnitWithId()
        {
            vuDetails = new DTO_VisualUnit();
            dataDisplayAsHtml = string.Empty;
            actionsDisplayAsHtml = string.Empty;
            paramsActionsDisplayAsHtml = string.Empty;
            totalRows = 0;
            viewerType = VisualUnitViewerType.Dynaminc_Table;
            pageNumber = 1;
            pageSize = 10;
            totalPages = 1;
            isSingleVU = false;
            chartVariationType = string.Empty;
            availableChartTypes = new List<VisualUnitViewerType>();
            drillThruDPList = new List<DrillThruDP>();
            sortColumnList = new List<SortColDP>();
            sortColumn = string.Empty;
            sortOrder = string.Empty;
            tableSettings = new DTO_TableSettings();
            IsEditAllowed = false;
            SnapshotCount = 0;
        }
    }

    /*
       * VU with params after the params are set with myFilter and also drillThru
            *                           "params": { "OrgId": [53], "BusinessSegmentId": [ 66782, 66796 ], */
    public class RunVisualUnitWithParams : ClientDtoResponse
    {
        /// <summary>
        /// A smaller variant of RunVisualUnitWithId. It has no actions HTML, drill-through list,
        /// table settings or snapshot data, so a handler filling it must not expect those members.
        /// </summary>
        public DTO_VisualUnit vuDetails { get; set; }
        public string dataDisplayAsHtml { get; set; }
        public string paramsActionsDisplayAsHtml { get; set; }
        public int totalRows { get; set; }
        public VisualUnitViewerType viewerType { get; set; }
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public int totalPages { get; set; }
        public bool isSingleVU { get; set; }
        public string chartVariationType { get; set; }
        public List<VisualUnitViewerType> availableChartTypes { get; set; }
        public List<SortColDP> sortColumnList { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }


        public RunVisualUnitWithParams()
        {
            vuDetails = new DTO_VisualUnit();
            dataDisplayAsHtml = string.Empty;
            paramsActionsDisplayAsHtml = string.Empty;
            totalRows = 0;
            viewerType = VisualUnitViewerType.Dynaminc_Table;
            pageNumber = 1;
            pageSize = 10;
            totalPages = 1;
            isSingleVU = false;
            chartVariationType = string.Empty;
            availableChartTypes = new List<VisualUnitViewerType>();
            sortColumnList = new List<SortColDP>();
            sortColumn = string.Empty;
            sortOrder = string.Empty;
        }
    }

    /*
     * Default Chart View
     *      http://localhost:57228/VisualUnit/2/16
     */
    public class RunVisualUnitChart : ClientDtoResponse
    {
        /// <summary>
        /// Starts false. It stays false unless the chart handler decides a chart can be drawn.
        /// </summary>
        public bool displayChart { get; set; }
        public DTO_VisualUnit vuDetails { get; set; }
        public string actionsDisplayAsHtml { get; set; }
        public string paramsActionsDisplayAsHtml { get; set; }
        public int totalRows { get; set; }
        public VisualUnitViewerType viewerType { get; set; }
        public List<VisualUnitViewerType> availableChartTypes { get; set; }
        public string chartVariationType { get; set; }
        /// <summary>
        /// Filled by chart builders. In the bar builder, each data row appends one category, one
        /// series value and one drill-through point, so entries at the same index describe the same
        /// bar.
        /// </summary>
        public ChartData chartData { get; set; }
        /// <summary>
        /// https://highcharts.com/chartjs/?fileName=SaveChart_jsfiddle.json&userName=highcharts&algorithmType=SaveChart&chartType=ColumnChart
        /// </summary>
        public string exportChartFullUrl { get; set; }
        /// <summary>
        /// Stays empty unless rows were cut off. The bar builder sets it when the table has more
        /// rows than it plots, for example "Only first 899 of 1200 ...".
        /// </summary>
        public string maxCategoriesMessage { get; set; }
        public List<ChartFilter> filterList { get; set; }
        public string filterListAsHtml { get; set; }
        public List<DrillThruDP> drillThruDPList { get; set; }
        public DTO_ChartSwitch chartSwitch { get; set; }
        public DTO_ChartSettings chartSettings { get; set; }
        public bool isHeatmap { get; set; }
        public string sqlString { get; set; }

        /// <summary>
        /// Minimum and Maximum day value for setting color estimates
        /// </summary>
        public List<double> heatmapRange { get; set; }

        public bool enable3dView { get; set; }

        public int SnapshotCount { get; set; }

        public DrillThruDP drilldownDP { get; set; }
        public DrillThruDP drillThruDP { get; set; }

        public List<DTO_VisualUnitDetail> pastDrillThruVUD { get; set; }

        public RunVisualUnitChart()
        {
            displayChart = false;
            vuDetails = new DTO_VisualUnit();
            actionsDisplayAsHtml = string.Empty;
            paramsActionsDisplayAsHtml = string.Empty;
            totalRows = 0;
            // Defaults to Chart_Bar, unlike the table responses, which default to a table viewer.
            viewerType = VisualUnitViewerType.Chart_Bar;
            availableChartTypes = new List<VisualUnitViewerType>();
            chartVariationType = string.Empty;
            chartData = new ChartData();
            exportChartFullUrl = string.Empty;
            maxCategoriesMessage = string.Empty;
            filterList = new List<ChartFilter>();
            filterListAsHtml = string.Empty;
            drillThruDPList = new List<DrillThruDP>();
            chartSwitch = new DTO_ChartSwitch();
            chartSettings = new DTO_ChartSettings();
            isHeatmap = false;
            heatmapRange = new List<double>();
            enable3dView = false;
            SnapshotCount = 0;
        }
    }

    /// <summary>
    /// Root of the chart payload. The x-axis categories and each entry of dataSeries[].data are
    /// parallel lists: category[i] labels data[i].
    /// </summary>
    public class ChartData
    {
        public string legendTitle { get; set; }
        public ChartDataXAxis xAxis { get; set; }
        public ChartDataYAxis yAxis { get; set; }
        public List<ChartDataSeries> dataSeries { get; set; }
        /// <summary>
        /// Separate from dataSeries. It holds one HeatMapDataSeries per heat-map cell instead of
        /// parallel value lists.
        /// </summary>
        public List<HeatMapDataSeries> heatmapJSON { get; set; }

        public ChartData()
        {
            legendTitle = string.Empty;
            xAxis = new ChartDataXAxis();
            yAxis = new ChartDataYAxis();
            dataSeries = new List<ChartDataSeries>();
            heatmapJSON = new List<HeatMapDataSeries>();
        }
    }

    public class ChartDataXAxis
    {
        public string title { get; set; }
        /// <summary>
        /// One label per plotted point, in the same order as each series' data list.
        /// </summary>
        public List<string> category { get; set; }

        public ChartDataXAxis()
        {
            title = string.Empty;
            category = new List<string>();
        }

    }

    public class ChartDataYAxis
    {
        public string title { get; set; }

        public ChartDataYAxis()
        {
            title = string.Empty;
        }
    }

    /// <summary>
    /// A series can carry plain values in data, scatter points in Scatterdata or stacked groups in
    /// dataColGrp; each starts empty. The constructor does not set measuretype, so it holds the
    /// enum's zero value until a builder assigns it.
    /// </summary>
    public class ChartDataSeries
    {
        public string name { get; set; }
        public HLDataType measuretype { get; set; }
        public List<double> data { get; set; }
        public List<Scatterdata> Scatterdata { get; set; }
        public List<ColumnGroup> dataColGrp { get; set; }

        public ChartDataSeries()
        {
            name = string.Empty;
            data = new List<double>();
            Scatterdata = new List<Scatterdata>();
            dataColGrp = new List<ColumnGroup>();

        }
    }

    public class HeatMapDataSeries
    {
        public string key { get; set; }
        public string name { get; set; }
        public double value { get; set; }
        public double dischargeCount { get; set; }
        public double meanLOS { get; set; }

        public HeatMapDataSeries()
        {
            key = string.Empty;
            name = string.Empty;
            value = 0.0;
            dischargeCount = 0.0;
            meanLOS = 0.0;
        }
    }

    /// <summary>
    /// Has no constructor, so dimension and dimensionName stay null until they are assigned.
    /// </summary>
    public class Scatterdata
    {
        public double index { get; set; }
        public double value { get; set; }
        public string dimension { get; set; }
        public string dimensionName { get; set; }
    }
    /// <summary>
    /// Has no constructor, so stack stays null until it is assigned.
    /// </summary>
    public class ColumnGroup
    {
        public double val { get; set; }
        public string stack { get; set; }
    }

    /// <summary>
    /// Sort Column DataPoint
    /// </summary>
    public class SortColDP
    {
        /// <summary>
        /// Links a rendered cell id to the column name used when sorting by that cell.
        /// </summary>
        public string cellId { get; set; }
        public string sortColName { get; set; }

        public SortColDP()
        {
            cellId = string.Empty;
            sortColName = string.Empty;
        }
    }

    /// <summary>
    /// Drill Thru DataPoint
    /// </summary>
    public class DrillThruDP
    {
        /// <summary>
        /// The bar builder composes this id as "{column}_{row}" with 1-based rows, so the first bar
        /// is "0_1". ParseTrToCells also rebuilds this type from JSON, so renaming a property
        /// changes which JSON keys map onto it.
        /// </summary>
        public string cellId { get; set; }
        public int meId { get; set; }       // metadata id
        public int vuDeId { get; set; }     // vudetailid
        public List<DrillThruDimDP> dimDPs { get; set; }   // list of dimensions and their values
        public int vuId { get; set; }  // vu id
        public List<DTO_MetadataDrillThruColumn> sortColumns { get; set; } // drill thru sort column metadataIds


        public DrillThruDP()
        {
            cellId = string.Empty;
            // The ids use -1 to mean "not set", which keeps them distinct from real ids that a
            // builder copies in.
            meId = -1;
            vuDeId = -1;
            dimDPs = new List<DrillThruDimDP>();
            vuId = -1;
            sortColumns = new List<DTO_MetadataDrillThruColumn>();
        }

    }

    /// <summary>
    /// contains the components of a table cell
    /// </summary>
    public class DTO_TableCell
    {
        /// <summary>
        /// One table cell as produced by ParseTrToCells. value is the decoded, trimmed text, cellId
        /// has its "td_" prefix removed, and drillThruDP stays null when the cell has no usable
        /// drill-through JSON.
        /// </summary>
        public string value { get; set; }
        public string classes { get; set; }
        public string cellId { get; set; }
        public DrillThruDP drillThruDP { get; set; }

        public DTO_TableCell ()
        {
            value = string.Empty;
            classes = string.Empty;
            cellId = string.Empty;
            // Null here, not an empty DrillThruDP, so "no drill-through" can be told apart from a
            // default point.
            drillThruDP = null;
        }

    }
    /// <summary>
    /// One dimension value within a drill-through point. The bar builder sets mdBId from the
    /// dimension's MetaDataBin.Id and overwrites drill with the result of CanDrillThru.
    /// </summary>
    public class DrillThruDimDP
    {
        public int mdId{ get; set; }
        public int mdBId { get; set; }
        public string val { get; set; }
        public int drill { get; set; }     

        public DrillThruDimDP()
        {
            mdId = -1;
            mdBId = -1;
            val = string.Empty;
            // Defaults to 1 when a builder or the JSON does not supply a value.
            drill = 1;
        }

    }

    #endregion
}
