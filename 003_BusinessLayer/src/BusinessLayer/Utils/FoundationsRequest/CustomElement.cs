/*
 * Request objects a client sends to run visual units, charts and active panels, to drill through
 * or export cell data, to look up field values and to add transactions, case notes or procedure
 * changes. Each one derives from ClientDtoRequest and only carries data. The constructors set
 * defaults: ids start at -1, and paging starts at page 1 with 10 rows. Properties a constructor
 * leaves alone keep the language default of 0, false or null. Several class names recur in the
 * FoundationsResponse namespace, so the namespace or qualification decides which type is meant.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using System.ComponentModel.DataAnnotations.Schema;

namespace ValtaTo.BusinessLayer.Utils.FoundationsRequest
{
    /// <summary>
    /// Request to run a stored visual unit by id, with paging, sorting, grand total and table
    /// settings. The constructor does not set EngineType, forceRefresh, sqlString, BuildQuery or
    /// drilldownDP, so they start as null, 0, null, false and null.
    /// </summary>
    public class RunVisualUnitWithId : ClientDtoRequest
    {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public int tempVisualUnitId { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
        public int viewerType { get; set; }
        public bool grandTotal { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        public int forceRefresh { get; set; }
        public string reasonForCall { get; set; }
        public DTO_TableSettings tableSettings { set; get; }
        public bool viewerTypeChanged { get; set; }
        public string EngineType { get; set; }
        public string callerType { get; set; }

        public bool IsReportFailed { set; get; } //This flag has been added for Payroll report failed and below are attributes 'sqlString', 'BuildQuery', 'totalRows' - Enhancement-Placeholder #086092210
        public bool BuildQuery { get; set; }
        public string sqlString { get; set; }
        public int totalRows { get; set; }
        /// <summary>
        /// This is the DataTransferObjects DrillThruDP. The drill-through requests use the
        /// FoundationsResponse DrillThruDP instead, so values of the two cannot be swapped.
        /// </summary>
        public ValtaTo.DataTransferObjects.DrillThruDP drilldownDP { get; set; } //This has been added for problem [#086152282] Condition formats in drillview do not match charts
        public RunVisualUnitWithId()
        {
            // Ids start at -1 rather than the int default of 0, the same starting value the chart
            // and drill-through requests use for their visual unit ids.
            dashBoardId = -1;
            visualUnitId = -1;
            tempVisualUnitId = -1;
            pageSize = 10;
            pageNumber = 1;
            viewerType = 1;
            viewerTypeChanged = false;
            grandTotal = true;
            sortColumn = String.Empty;
            sortOrder = String.Empty;

            callerType = string.Empty;
            reasonForCall = string.Empty;
            // A fresh settings object is created so callers can set its members without checking
            // for null first.
            tableSettings = new DTO_TableSettings();
            
            //Payroll report failed and below attributes added for Placeholder #086092210
            IsReportFailed = false;
            totalRows = 0;
        }
    }
    /// <summary>
    /// Carries the paging and sorting fields of RunVisualUnitWithId plus a whole visualUnitDef, but
    /// no forceRefresh, callerType, engine or query fields.
    /// </summary>
    public class RunVisualUnitWithParams : ClientDtoRequest
    {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public int tempVisualUnitId { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
        public int viewerType { get; set; }
        public DTO_VisualUnit visualUnitDef { get; set; }
        public bool grandTotal { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        public DTO_TableSettings tableSettings { get; set; }

        public RunVisualUnitWithParams()
        {
            dashBoardId = -1;
            visualUnitId = -1;
            tempVisualUnitId = -1;
            pageSize = 10;
            pageNumber = 1;
            viewerType = 1;
            // Starts as an empty DTO_VisualUnit rather than null, so the definition's members can
            // be read before a caller replaces it.
            visualUnitDef = new DTO_VisualUnit();
            grandTotal = true;
            sortColumn = String.Empty;
            sortOrder = String.Empty;
            tableSettings = new DTO_TableSettings();
        }
    }

    /// <summary>
    /// Chart counterpart of the table run request: chart filters, a switch and settings replace
    /// paging and sorting. Its reason property is spelled reasonforcall, unlike reasonForCall on
    /// the table requests, and C# code written against one spelling does not compile against the
    /// other.
    /// </summary>
    public class RunVisualUnitChart : ClientDtoRequest
      {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public int tempVisualUnitId { get; set; }
        public int viewerType { get; set; }
        public int forceRefresh { get; set; }
        public string reasonforcall { get; set; }
        /// <summary>
        /// This resolves to the ChartFilter declared in this namespace, not the FoundationsResponse
        /// one imported by the using directive, because types of the enclosing namespace are found
        /// before using directives are considered.
        /// </summary>
        public List<ChartFilter> chartFilter { get; set; }
        public DTO_ChartSwitch chartSwitch { get; set; }
        public DTO_ChartSettings chartSettings { get; set; }
        public bool viewerTypeChanged { get; set; }
        public string callerType { get; set; }
        public string EngineType { get; set; }
        public bool Is3DView { get; set; }
        public string sqlString { get; set; }
        public bool BuildQuery { get; set; }
        public ValtaTo.DataTransferObjects.DrillThruDP drilldownDP { get; set; } //This has been added for problem [#086152282] Condition formats in drillview do not match charts

        /// <summary>
        /// The constructor does not set forceRefresh, EngineType, sqlString, BuildQuery or
        /// drilldownDP, so they keep 0, null, null, false and null.
        /// </summary>
        public RunVisualUnitChart()
        {
            dashBoardId = -1;
            visualUnitId = -1;
            tempVisualUnitId = -1;
            reasonforcall = string.Empty;
            viewerTypeChanged = false;
            viewerType = 1;
            chartFilter = new List<ChartFilter>();
            chartSwitch = new DTO_ChartSwitch();
            chartSettings = new DTO_ChartSettings();
            callerType = string.Empty;
            Is3DView = false;
        }
    }

    /// <summary>
    /// Pairs a metadata id with a filter value string, defaulting to -1 and empty. It has a
    /// different shape from the response ChartFilter.
    /// </summary>
    public class ChartFilter
    {
        public int metaDataId { get; set; }
        public string filterValue { get; set; }

        public ChartFilter()
        {
            metaDataId = -1;
            filterValue = string.Empty;
        }
    }

    /// <summary>
    /// Request to drill through from a clicked cell or chart point. It identifies the visual unit,
    /// the cell with its value, series and category, the paging, the drill-through set and the
    /// search inputs, plus the trail of past views.
    /// </summary>
    public class DrillThruVisualUnitWithId : ClientDtoRequest
    {
        public bool EnableNavigationPopup { get; set; }
        public int vuId { get; set; }
        public int vuTempId { get; set; }
        public string cellId { get; set; }
        public string cellValue { get; set; }
        public string cellValueseriesName { get; set; }
        public string cellValuecategoryName { get; set; }
        public int vudetails_viewerType { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
        /// <summary>
        /// Both drillThruDP and drilldownDP are the FoundationsResponse DrillThruDP. The
        /// constructor creates drillThruDP empty but leaves drilldownDP null.
        /// </summary>
        public ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP drillThruDP { get; set; }
        public int drillThruSetId { get; set; }
        /// <summary>
        /// The constructor does not set this, so it starts at 0 rather than the -1 the run requests
        /// use.
        /// </summary>
        public int dashBoardId { get; set; }

        //will be used to show "Available Pastviews" drop down, to list present and all past navigations sequnce of reports,
        // ==> Client Server Stateless ==> Uses to re-create prsent and all past views
        public List<DTO_VisualUnitDetail> pastDrillThruVUD { set; get; } = new List<DTO_VisualUnitDetail>();

        //Holds the current/active user inputed search string
        public string drillThruSearchString { get; set; }
        public string drillThruActionType { get; set; }
        public string callerType { get; set; }
        public string EngineType { get; set; }
        public List<SearchColumnValues> InputSearchList { set; get; }
        /// <summary>
        /// Starts at -1, not the 0 used for totalRows on RunVisualUnitWithId, so a reader can tell
        /// an unset count from a count of zero rows.
        /// </summary>
        public int TotalRows { get; set; }
        public bool isSummaryReport { get; set; }
        public string MeasureListValue { get; set; }
        
        public string CurrentClickedMeasure { get; set; }
       
        //This has been added for Placeholder #084846012 - As End User I need to be able to view HELPTEXT of columns on Visual Units when Hovering over COLUMN LABEL NAMES
        public bool ishelprequest { get; set; }
        public ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP drilldownDP { get;  set; }

        // the current row's values by column, that "get next" continues from, and the target parameters of the form it opens
        public Dictionary<string, object> columnsData { get; set; }
        public string JavascriptTargetParams { get; set; }

        /// <summary>
        /// EngineType defaults to "oldengine" here and in ExportVUDrillThruData, while the run
        /// requests leave it null. vudetails_viewerType starts at -1 instead of the 1 used for
        /// viewerType elsewhere. drillThruSearchString, columnsData, JavascriptTargetParams and
        /// drilldownDP stay null, and ishelprequest and EnableNavigationPopup stay false.
        /// </summary>
        public DrillThruVisualUnitWithId()
        {
            vuId = -1;
            vuTempId = -1;
            cellId = string.Empty;
            cellValue = string.Empty;
            cellValueseriesName = string.Empty;
            cellValuecategoryName = string.Empty;
            vudetails_viewerType = -1;
            pageSize = 10;
            pageNumber = 1;
            drillThruDP = new ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP();
            drillThruSetId = -1;

            drillThruActionType = string.Empty;
            callerType = string.Empty;
            EngineType = "oldengine";
            InputSearchList = new List<SearchColumnValues>();
            TotalRows = -1;
            isSummaryReport = false;
            MeasureListValue = string.Empty;
            CurrentClickedMeasure = string.Empty;
        }
    }

    /// <summary>
    /// Has the same locating and search fields as the drill-through request, without the series,
    /// category, caller or column data. The constructor sets every reference property, so none of
    /// them starts null.
    /// </summary>
    public class ExportVUDrillThruData : ClientDtoRequest
    {
        public int vuId { get; set; }
        public int vuTempId { get; set; }
        public string cellId { get; set; }
        public string cellValue { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
        public ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP drillThruDP { get; set; }
        public int drillThruSetId { get; set; }
        public int dashBoardId { get; set; }

        public string drillThruSearchString { get; set; }
        public List<SearchColumnValues> InputSearchList { set; get; }
        public string EngineType { get; set; }

        public ExportVUDrillThruData()
        {
            vuId = -1;
            vuTempId = -1;
            cellId = string.Empty;
            cellValue = string.Empty;
            pageSize = 10;
            pageNumber = 1;
            drillThruDP = new ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP();
            drillThruSetId = -1;
            // Starts empty here, whereas DrillThruVisualUnitWithId leaves its search string null.
            drillThruSearchString = string.Empty;
            InputSearchList = new List<SearchColumnValues>();
            EngineType = "oldengine";
        }
    }

    /// <summary>
    /// Names a field and a value string together with patient, encounter and case identifiers. All
    /// five are strings that start empty rather than null.
    /// </summary>
    public class GetFieldValueList : ClientDtoRequest
    {
        public string fieldname { get; set; }
        public string valuestring { get; set; }
        public string patientid { get; set; }
        public string encounterid { get; set; }
        public string caseid { get; set; }

        public GetFieldValueList()
        {
            fieldname = string.Empty;
            valuestring = string.Empty;
            patientid = string.Empty;
            encounterid = string.Empty;
            caseid = string.Empty;
        }
    }

    /// <summary>
    /// Extends the table run fields with study, physician, technician, priority and site details.
    /// </summary>
    public class RunActivePanelWithId : ClientDtoRequest
    {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public int tempVisualUnitId { get; set; }
        public int pageSize { get; set; }
        public int pageNumber { get; set; }
        public int viewerType { get; set; }
        public bool grandTotal { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        public int forceRefresh { get; set; }
        public string reasonForCall { get; set; }
        public String studyinfo { get; set; }
        public String accessionnumber { get; set; }
        public int imagecount { get; set; }
        public int priorscount { get; set; }
        public String doctorsname { get; set; }
        public String doctorsphone { get; set; }
        public String doctorspager { get; set; }
        public String technotes { get; set; } //Tech Notes Box For Stat Reason Text
        public Boolean superstat { get; set; }
        public int priority { get; set; }
        public int state { get; set; }
        
        public int userpersonalized { get; set; } 
       
        public String sitecode { get; set; }
        public int site_key { get; set; }
        public String site_name { get; set; }
        public String sitecode3 { get; set; }
        public String datecode6digit { get; set; }
        public String rawcasenumber { get; set; }
        public string PatientLocation { get; set; } //STAT Portal Enhancements - Added Patient Location
        public string RadTechphone { get; set; } //RADTech Phone Number

        /// <summary>
        /// priority is not set, so it starts at 0, while state and site_key start at -1. sitecode3,
        /// datecode6digit and rawcasenumber stay null even though the other site strings start
        /// empty.
        /// </summary>
        public RunActivePanelWithId()
        {
            dashBoardId = -1;
            visualUnitId = -1;
            tempVisualUnitId = -1;
            pageSize = 10;
            pageNumber = 1;
            viewerType = 1;
            grandTotal = true;
            sortColumn = String.Empty;
            sortOrder = String.Empty;
            reasonForCall = "";
            studyinfo = "";
            accessionnumber  = "";
            imagecount = 0;
            priorscount = 0;
            doctorsname  = "";
            doctorsphone  = "";
            doctorspager  = "";
            technotes  = "";
            superstat  = false;
            state = -1;
            //Personalization
            userpersonalized = 0;
            sitecode = "";
            site_name = "";
            site_key = -1;
            RadTechphone = string.Empty;
            PatientLocation = string.Empty;
        }
    }

    /// <summary>
    /// The transaction itself starts null, so anything reading ft's members depends on the sender
    /// having filled it in.
    /// </summary>
    public class AddFinancialTransaction : ClientDtoRequest
    {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public DTO_FinancialTransaction ft { get; set; }

        public AddFinancialTransaction()
        {
            dashBoardId = -1;
            visualUnitId = -1;
            ft = null;
        }
    }

    /// <summary>
    /// Like AddFinancialTransaction, the case note payload cn starts null and the two ids start at
    /// -1.
    /// </summary>
    public class AddCaseNote : ClientDtoRequest
    {
        public int dashBoardId { get; set; }
        public int visualUnitId { get; set; }
        public DTO_CaseNote cn { get; set; }

        public AddCaseNote()
        {
            dashBoardId = -1;
            visualUnitId = -1;
            cn = null;
        }
    }

    /// <summary>
    /// Unlike the other requests, all five properties start null rather than empty, so a consumer
    /// has to handle null for any value the sender omits.
    /// </summary>
    public class UpdatePatientProcedure : ClientDtoRequest
    {
        public String reasonforcall { get; set; }
        public String fieldname { get; set; }
        public String newkey { get; set; }
        public String patientkey { get; set; }
        public String procedureid { get; set; }

        public UpdatePatientProcedure()
        {
            reasonforcall = null;
            fieldname = null;
            newkey = null;
            patientkey = null;
            procedureid = null;
        }
    }

    /// <summary>
    /// searchstring starts null, because the constructor sets nothing.
    /// </summary>
    public class GetAllVisualUnits : ClientDtoRequest
    {
        // Param to support another function to search through our existing visual units
        public String searchstring { get; set; }

        public GetAllVisualUnits()
        {
        }
    }
}
