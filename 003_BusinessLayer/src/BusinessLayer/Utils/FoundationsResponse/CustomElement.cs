/*
 * Response objects returned to the client for drill-through, export, element lists, active panels,
 * stat case lists, financial transactions, case notes, patient lookup and the visual unit list.
 * Each one derives from ClientDtoResponse and only carries values. Where paging appears, the
 * constructors start at page 1 of 10 rows, with one total page and zero rows. Some classes start
 * their collections empty and others start them null, so check the constructor before iterating.
 * Several names match request types and differ only by namespace.
 */
using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.BusinessLayer.Utils.FoundationsResponse
{
    /// <summary>
    /// Carries drill-through results as HTML and as dictionaries, along with permission flags, sort
    /// and search state, drill-through sets and a pastDrillThruVUD list of the same type as the
    /// request's.
    /// </summary>
    public class DrillThruVisualUnitWithId : ClientDtoResponse
    {       
        public int rowCount { get; set; }
        public int drillThruSetId { get; set; }
        public string drillThruDataAsHtml { get; set; }
        public string drillThruInfoAsHtml { get; set; }
        public string drillThruSetAsHtml { get; set; }
        public bool allowAssignDrillView { get; set; }
        public bool allowDataExport { get; set; }
        public bool allowPatientLookup { get; set; }
        public bool allowDataFix { get; set; }
        public bool allowUserNote { get; set; }
        public bool allowActivePanel { get; set; }
        public bool allowCreateDrillThruSet { get; set; }
        public Dictionary<string, object> drillThroughDataAsJSON { get; set; }
        public Dictionary<string, object> renderMetadata { set; get; }
        public string DrillthruQuery { set; get; }
        public List<SearchColumnValues> InputSearchList { set; get; }
        public List<DTO_MetadataDrillThruColumn> SortColumns { set; get; }
        public List<DTO_MetadataDrillThruColumn> SortableColumns { set; get; }
        public int DisplayTotalpages { set; get; }
        public bool RevisitDrillthru { set; get; }
        public bool ishelprequest { set; get; }
        public string cellValue { set; get; }

        public string currentClickedMeasure { get; set; }
        public List<DTO_DrillThruSetForPresentation> DrillThruSets { get; set; }
        public List<KeyValuePair<string, string>> DrillThruInfo { get; set; }
        public List<DTO_VisualUnitDetail> pastDrillThruVUD { set; get; }

        /// <summary>
        /// The constructor leaves drillThroughDataAsJSON, SortableColumns, DrillThruSets,
        /// pastDrillThruVUD, cellValue and currentClickedMeasure null. allowPatientLookup,
        /// allowDataFix, allowUserNote, allowActivePanel and ishelprequest are never set, so they
        /// stay false.
        /// </summary>
        public DrillThruVisualUnitWithId()
        {
            //Initialize the internal variables
            rowCount = 0;
            drillThruSetId = -1;
            drillThruDataAsHtml = string.Empty;
            drillThruInfoAsHtml = string.Empty;
            drillThruSetAsHtml = string.Empty;
            allowAssignDrillView = false;
            allowDataExport = false;
            allowCreateDrillThruSet = false;
            renderMetadata = new Dictionary<string, object>();
            DrillthruQuery = string.Empty;
            InputSearchList = new List<SearchColumnValues>();
            SortColumns = new List<DTO_MetadataDrillThruColumn>();
            // Starts at one page even though rowCount starts at 0, matching totalPages on
            // RunActivePanel.
            DisplayTotalpages = 1;
            RevisitDrillthru = false;
            DrillThruInfo = new List<KeyValuePair<string, string>>();
        }
    }

    /// <summary>
    /// Returns the exported row count and a fileGuid string, which stays empty until set.
    /// </summary>
    public class ExportVUDrillThruData : ClientDtoResponse
    {
        public int rowCount { get; set; }
        public string fileGuid { get; set; }

        public ExportVUDrillThruData()
        {
            //Initialize the internal variables
            rowCount = 0;
            fileGuid = string.Empty;
        }
    }

    /// <summary>
    /// elementList starts null, not empty, and uielement_hint starts at 0.
    /// </summary>
    public class UI_ElementList : ClientDtoResponse
    {
        public int uielement_hint { get; set; }
        public List<KVPair> elementList { get; set; }

        public UI_ElementList()
        {
            uielement_hint = 0;
            elementList = null;
        }
    }
    /// <summary>
    /// Result of running an active panel. It holds the rendered HTML for the form, data and
    /// actions, the paging and chart options, drill-through points, sort columns, and the site
    /// lists behind the user-specific restriction.
    /// </summary>
    public class RunActivePanel : ClientDtoResponse
    {
        public string formAsHtml { get; set; }
        public DTO_VisualUnit vuDetails { get; set; }
        public string dataDisplayAsHtml { get; set; }
        public string actionsDisplayAsHtml { get; set; }
        public string paramsActionsDisplayAsHtml { get; set; }
        public int totalRows { get; set; }
        public VisualUnitViewerType viewerType { get; set; }
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public int totalPages { get; set; }
        public bool isSingleVU { get; set; }
        public string chartVariationType { get; set; }
        public List<VisualUnitViewerType> availableChartTypes { get; set; }
        /// <summary>
        /// The unqualified DrillThruDP resolves to the FoundationsResponse type, because members of
        /// the enclosing namespace win over the DataTransferObjects type imported by using.
        /// </summary>
        public List<DrillThruDP> drillThruDPList { get; set; }
        public List<SortColDP> sortColumnList { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        //Administrator access restriction permitted sites
        public bool userSpecific { get; set; }
        public List<string> permittedsitelist { get; set; }
        public List<int> permittedsitekeylist { get; set; }
        public List<string> permittedsitecodes { get; set; }
        public List<string> permittedsitecasetypes { get; set; }
        public List<string> permittedsitecernerlist { get; set; }
        public List<string> permittedcernersitePrefix { get; set; }
        public List<string> permittedVistaSitecodes { get; set; }
        public bool AllowStatPortal { get; set; }

        /// <summary>
        /// Every list starts empty, viewerType starts at HTML_TABLE, and formAsHtml is the only
        /// property left null.
        /// </summary>
        public RunActivePanel()
        {
            vuDetails = new DTO_VisualUnit();
            dataDisplayAsHtml = string.Empty;
            actionsDisplayAsHtml = string.Empty; //This is added for Problem #085764488
            paramsActionsDisplayAsHtml = string.Empty; //This is added for Problem #085764488
            totalRows = 0;
            viewerType = VisualUnitViewerType.HTML_TABLE;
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
            userSpecific = false;
            permittedsitelist = new List<string>();
            permittedsitecodes = new List<string>();
            permittedsitekeylist = new List<int>();
            permittedsitecasetypes = new List<string>();
            permittedsitecernerlist = new List<string>(); //Cerner
            permittedcernersitePrefix = new List<string>();
            permittedVistaSitecodes = new List<string>();
            AllowStatPortal = false;
        }
    }
    /// <summary>
    /// Shares most of RunActivePanel's fields and adds caselist. Of the site lists, it keeps only
    /// permittedsitelist.
    /// </summary>
    public class RunGetStatCaseList : ClientDtoResponse
    {
        public string formAsHtml { get; set; }
        public DTO_VisualUnit vuDetails { get; set; }
        public string dataDisplayAsHtml { get; set; }
        public string actionsDisplayAsHtml { get; set; }
        public string paramsActionsDisplayAsHtml { get; set; }
        public int totalRows { get; set; }
        public VisualUnitViewerType viewerType { get; set; }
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
        //Administrator access restriction permitted sites
        public bool userSpecific { get; set; }
        public List<DTO_AP_StatCase> caselist { get; set; }
        public List<string> permittedsitelist { get; set; }
        public bool AllowStatPortal { set; get; }

        /// <summary>
        /// Unlike RunActivePanel, vuDetails and all five lists start null and viewerType starts at
        /// UNKNOWN, so readers must check for null before iterating. formAsHtml is null as well.
        /// </summary>
        public RunGetStatCaseList()
        {
            vuDetails = null;
            dataDisplayAsHtml = string.Empty;
            actionsDisplayAsHtml = string.Empty; //This is added for Problem #085764488
            paramsActionsDisplayAsHtml = string.Empty;
            totalRows = 0;
            viewerType = VisualUnitViewerType.UNKNOWN;
            pageNumber = 1;
            pageSize = 10;
            totalPages = 1;
            isSingleVU = false;
            chartVariationType = string.Empty;
            availableChartTypes = null;
            drillThruDPList = null;
            sortColumnList = null;
            sortColumn = string.Empty;
            sortOrder = string.Empty;
            userSpecific = false;
            caselist = null;
            permittedsitelist = null;
            AllowStatPortal = false;
        }
    }
    /// <summary>
    /// The transaction list starts null rather than empty.
    /// </summary>
    public class FinancialTransactions : ClientDtoResponse
    {
        public List<DTO_FinancialTransaction> ft { get; set; }

        public FinancialTransactions()
        {
            ft = null;
        }
    }

    /// <summary>
    /// The case note list starts null rather than empty.
    /// </summary>
    public class CaseNotes : ClientDtoResponse
    {
        public List<DTO_CaseNote> cn { get; set; }

        public CaseNotes()
        {
            cn = null;
        }
    }

    /// <summary>
    /// Only patientDataAsHtml is initialized. patientkey and contextkey start at 0, while pt,
    /// procedures, every DataTable and every list stay null until filled.
    /// </summary>
    public class PatientLookup : ClientDtoResponse
    {
        public int patientkey { get; set; }
        public int contextkey { get; set; }
        public string patientDataAsHtml { get; set; }
        public string pt { get; set; }

        public List<int> procedurekeys { get; set; }
        public System.Data.DataTable procedurelist { get; set; }
        public string procedures { get; set; }
        public System.Data.DataTable workflow { get; set; }
        public System.Data.DataTable clinical { get; set; }
        public System.Data.DataTable staff { get; set; }
        public System.Data.DataTable inventory { get; set; }
        public System.Data.DataTable vitalsigns { get; set; }
        public List<string> allowedtransactiontypes { get; set; }
        public List<DTO_FinancialTransaction> ft { get; set; }

        public List<string> allowednotetypes { get; set; }
        public List<DTO_CaseNote> notes { get; set; }
        public PatientLookup()
        {
            patientDataAsHtml = string.Empty;
        }
    }

    /// <summary>
    /// visualUnitInfo starts as an empty list, so an empty result can be iterated without a null
    /// check.
    /// </summary>
    public class GetAllVisualUnits : ClientDtoResponse
    {
        public List<BriefVisualUnitInfo> visualUnitInfo { get; set; }

        public GetAllVisualUnits()
        {
            visualUnitInfo = new List<BriefVisualUnitInfo>();
        }
    }

    /// <summary>
    /// Summary row for one visual unit. createdOn and lastUpdatedOn are plain strings, so their
    /// format is whatever the code filling them writes. The empty constructor leaves the ints at 0,
    /// isSummary false and the strings null.
    /// </summary>
    public class BriefVisualUnitInfo
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int userId { get; set; }
        public string createdBy { get; set; }
        public string createdOn { get; set; }
        public string lastUpdatedOn { get; set; }
        public bool isSummary { get; set; }
        public int privacyLock { get; set; }
        public int updatedByUserId { get; set; }
        public string updatedByUserName { get; set; }
        public int viewerType { get; set; }

        public BriefVisualUnitInfo()
        {

        }
    }
}
