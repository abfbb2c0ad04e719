/*
 * Carries the result of running an active panel out of the API: rendered HTML fragments, the
 * visual unit's details, paging and sort state, chart options, drill-through entries and the lists
 * of sites the caller may see. One constructor builds an empty response with fixed defaults. The
 * other lifts each value off a RunActivePanel built further down, so a controller can wrap a
 * business result in one call. No method reads or checks the values; the type only holds them.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Newtonsoft.Json;
using System.Collections.Generic;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace PresentationLayer.APIDTOs
{
    public class ApiDtoRunActivePanel : ApiDTO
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
        /// DrillThruDP resolves through the using alias above to the FoundationsResponse type, so
        /// the name cannot clash with a same-named type in the other imported namespaces.
        /// </summary>
        public List<DrillThruDP> drillThruDPList { get; set; }
        public List<SortColDP> sortColumnList { get; set; }
        public string sortColumn { get; set; }
        public string sortOrder { get; set; }
        public bool userSpecific { get; set; }
        public List<string> permittedsitelist { get; set; }
        public List<string> permittedsitecodes { get; set; }
        public List<int> permittedsitekeylist { get; set; }
        public List<string> permittedsitecasetypes { get; set; }
        public List<string> permittedsitecernerlist { get; set; }
        public List<string> permittedcernersitePrefix { get; set; }
        public List<string> permittedVistaSitecodes { get; set; }
        public string displayMessage { get; set; }
        public OperationStatusCode statusCode { get; set; }

        /// <summary>
        /// The default constructor does not assign this, so a fresh instance starts with the bool
        /// default, false.
        /// </summary>
        public bool AllowStatPortal { get; set; }



        /// <summary>
        /// Gives a consumer readable values before any panel has run: an empty visual unit, empty
        /// HTML strings and lists, and a DynamicTable viewer. Paging is page 1 of 1 at 10 rows per
        /// page, so totalRows 0 still reports one page. statusCode stays NotSet until a business
        /// result supplies one.
        /// </summary>
        public ApiDtoRunActivePanel() : base()

        {
            vuDetails = new DTO_VisualUnit();
            dataDisplayAsHtml = string.Empty;
            actionsDisplayAsHtml = string.Empty;
            paramsActionsDisplayAsHtml = string.Empty;
            totalRows = 0;
            viewerType = VisualUnitViewerType.DynamicTable;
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
            permittedsitekeylist = new List<int>();
            permittedsitecasetypes = new List<string>();
            permittedsitecernerlist = new List<string>();
            permittedcernersitePrefix = new List<string>();
            statusCode = OperationStatusCode.NotSet;
            
        }


        /// <summary>
        /// Takes each value straight from the business-layer result, so a null argument throws
        /// NullReferenceException at the first read. Lists are assigned rather than rebuilt, so the
        /// DTO holds whatever list objects the source's getters return.
        /// </summary>
        public ApiDtoRunActivePanel(RunActivePanel clientDtoResponse) : base()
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
            this.permittedsitelist = clientDtoResponse.permittedsitelist;
            this.permittedsitecodes = clientDtoResponse.permittedsitecodes;
            this.permittedsitekeylist = clientDtoResponse.permittedsitekeylist;
            this.permittedsitecasetypes = clientDtoResponse.permittedsitecasetypes;
            this.permittedsitecernerlist = clientDtoResponse.permittedsitecernerlist;
            this.permittedcernersitePrefix = clientDtoResponse.permittedcernersitePrefix;
            this.permittedVistaSitecodes = clientDtoResponse.permittedVistaSitecodes;
            // The casts make the compiler bind displayMessage and statusCode to the members
            // declared on ClientDtoResponse, so any same-named members declared on RunActivePanel
            // are not the ones read.
            this.displayMessage = ((ClientDtoResponse)clientDtoResponse).displayMessage;
            this.statusCode = ((ClientDtoResponse)clientDtoResponse).statusCode;
            this.AllowStatPortal = clientDtoResponse.AllowStatPortal;

        }
    }
}
