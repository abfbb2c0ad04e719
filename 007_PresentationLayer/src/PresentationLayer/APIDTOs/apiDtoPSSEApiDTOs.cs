/*
 * Holds the result of fetching a stat case list: the same rendered-HTML, paging, sorting, chart
 * and drill-through values as an active panel response, plus the stat cases and permitted sites.
 * Two classes of near-identical shape are declared. One carries an extra permittedsitecodes list,
 * and both are filled from a RunGetStatCaseList in the same way. Their empty constructors leave
 * each list and the visual unit null and set the viewer type to Unspecified, so a consumer must
 * null-check before iterating.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using System.Collections.Generic;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace PresentationLayer.APIDTOs
{
    /// <summary>
    /// Differs from APIDtoRunGetStatCaseList below only by carrying permittedsitecodes; the two are
    /// declared separately, so a change to one shape does not reach the other.
    /// </summary>
    public class ApoDtoRunGetStatCaseList : ApiDTO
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
        /// DrillThruDP resolves through the using alias to the FoundationsResponse type, not to any
        /// same-named type in the other imported namespaces.
        /// </summary>
        public List<DrillThruDP> drillThruDPList { get; set; }
        public List<SortColDP> sortColumnList { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        public bool userSpecific { get; set; }
        /// <summary>
        /// Holds the stat case rows as DTO_AP_StatCase items; it stays null until a source supplies
        /// them.
        /// </summary>
        public List<DTO_AP_StatCase> caselist { get; set; }
        public List<string> permittedsitelist { get; set; }
        public List<string> permittedsitecodes { get; set; }

        public bool AllowStatPortal { get; set; }

        /// <summary>
        /// Starts with paging of page 1 of 1 at 10 rows per page and totalRows 0. Unlike the active
        /// panel DTO, the lists here stay null rather than empty.
        /// </summary>
        public ApoDtoRunGetStatCaseList() : base()
        {
            // vuDetails starts null here, so reading its members on a fresh instance throws
            // NullReferenceException.
            vuDetails = null;
            dataDisplayAsHtml= string.Empty;
            actionsDisplayAsHtml= string.Empty;
            paramsActionsDisplayAsHtml= string.Empty;
            totalRows= 0;
            // Unspecified here, not DynamicTable as in the active panel DTO, so a fresh instance
            // names no viewer.
            viewerType = VisualUnitViewerType.Unspecified;
            pageNumber= 1;
            pageSize= 10;
            totalPages= 1;
            isSingleVU= false;
            chartVariationType= string.Empty;
            availableChartTypes= null;
            drillThruDPList= null;
            sortColumnList = null;
            sortColumn= string.Empty;
            sortOrder= string.Empty;
            userSpecific= false;
            caselist = null;
            permittedsitelist = null;
            permittedsitecodes = null;
            AllowStatPortal = false;
        }


        /// <summary>
        /// Copies the business-layer result value by value, so a null argument throws
        /// NullReferenceException on the first read. Null lists in the source stay null here.
        /// </summary>
        public ApoDtoRunGetStatCaseList(RunGetStatCaseList clientDtoResponse) : base()
        {
            this.vuDetails = clientDtoResponse.vuDetails;
            this.dataDisplayAsHtml = clientDtoResponse.dataDisplayAsHtml;
            this.actionsDisplayAsHtml = clientDtoResponse.actionsDisplayAsHtml;
            this.paramsActionsDisplayAsHtml = clientDtoResponse.paramsActionsDisplayAsHtml;
            this.totalRows = clientDtoResponse.totalRows;
            this.viewerType = clientDtoResponse.viewerType;
            this.pageNumber = clientDtoResponse.pageNumber;
            this.pageSize = clientDtoResponse.pageSize;
            this.totalPages = clientDtoResponse.totalPages;
            this.isSingleVU = clientDtoResponse.isSingleVU;
            this.chartVariationType = clientDtoResponse.chartVariationType;
            this.availableChartTypes = clientDtoResponse.availableChartTypes;
            this.drillThruDPList = clientDtoResponse.drillThruDPList;
            this.sortColumnList = clientDtoResponse.sortColumnList;
            this.sortColumn = clientDtoResponse.sortColumn;
            this.sortOrder = clientDtoResponse.sortOrder;
            this.userSpecific = clientDtoResponse.userSpecific;
            // The case rows are passed on exactly as the source returns them.
            this.caselist = clientDtoResponse.caselist;
            this.permittedsitelist = clientDtoResponse.permittedsitelist;
            this.AllowStatPortal = clientDtoResponse.AllowStatPortal;
        }
    }

    /// <summary>
    /// Same fields and mapping as ApoDtoRunGetStatCaseList but without permittedsitecodes, so code
    /// that reads site codes must use the other class.
    /// </summary>
    public class APIDtoRunGetStatCaseList : ApiDTO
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
        public bool userSpecific { get; set; }
        public List<DTO_AP_StatCase> caselist { get; set; }
        public List<string> permittedsitelist { get; set; }
        public bool AllowStatPortal { get; set; }

        /// <summary>
        /// Same defaults as the other class: page 1 of 1 at 10 rows, null lists and visual unit,
        /// and AllowStatPortal false.
        /// </summary>
        public APIDtoRunGetStatCaseList() : base()
        {
            vuDetails = null;
            dataDisplayAsHtml = string.Empty;
            actionsDisplayAsHtml = string.Empty;
            paramsActionsDisplayAsHtml = string.Empty;
            totalRows = 0;
            viewerType = VisualUnitViewerType.Unspecified;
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


        /// <summary>
        /// Maps the same source values as the first class's constructor; a null argument throws on
        /// the first read.
        /// </summary>
        public APIDtoRunGetStatCaseList(RunGetStatCaseList clientDtoResponse) : base()
        {
            this.vuDetails = clientDtoResponse.vuDetails;
            this.dataDisplayAsHtml = clientDtoResponse.dataDisplayAsHtml;
            this.actionsDisplayAsHtml = clientDtoResponse.actionsDisplayAsHtml;
            this.paramsActionsDisplayAsHtml = clientDtoResponse.paramsActionsDisplayAsHtml;
            this.totalRows = clientDtoResponse.totalRows;
            this.viewerType = clientDtoResponse.viewerType;
            this.pageNumber = clientDtoResponse.pageNumber;
            this.pageSize = clientDtoResponse.pageSize;
            this.totalPages = clientDtoResponse.totalPages;
            this.isSingleVU = clientDtoResponse.isSingleVU;
            this.chartVariationType = clientDtoResponse.chartVariationType;
            this.availableChartTypes = clientDtoResponse.availableChartTypes;
            this.drillThruDPList = clientDtoResponse.drillThruDPList;
            this.sortColumnList = clientDtoResponse.sortColumnList;
            this.sortColumn = clientDtoResponse.sortColumn;
            this.sortOrder = clientDtoResponse.sortOrder;
            this.userSpecific = clientDtoResponse.userSpecific;
            this.caselist = clientDtoResponse.caselist;
            this.permittedsitelist = clientDtoResponse.permittedsitelist;
            this.AllowStatPortal = clientDtoResponse.AllowStatPortal;
        }
    }
}
