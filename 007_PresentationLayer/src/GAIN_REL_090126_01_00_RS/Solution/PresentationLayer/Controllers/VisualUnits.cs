/*
 * Exposes an HTTP API under API/v3/visualunit for reading, creating, previewing, running, editing
 * and deleting visual units, and for their targets, favourites, email subscriptions, snapshots,
 * snapshot notes, chart image export and patient timelines. Each action resolves the calling user
 * from the request, maps the incoming API DTO field by field into a business-layer request, calls
 * a static business class, and maps the result back into an API DTO or into HLResponse.data.
 * Failures either throw FoundationsException, with a hint looked up by message key in
 * Validation_err_message_hints, or are appended as MessageResult entries. Running a unit requires
 * MapToServiceObject and VisualUnitsExecute to agree on which viewer types are table runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using Microsoft.Net.Http.Headers;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using Microsoft.AspNetCore.Identity;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using static System.Net.Mime.MediaTypeNames;
using System.Xml.Linq;
using ValtaTo.PresentationLayer.Controllers;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using RunVUBL = ValtaTo.BusinessLayer.RunVUBL;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace ValtaTo.API.V3
{
    /// <summary>
    /// The controller holds no fields, so each action works only from its bound parameters, the
    /// current Request and HttpContext, and the static business-layer classes. Every route template
    /// below is relative to API/v3/visualunit.
    /// </summary>
    [ApiController]
    [Route("API/v3/visualunit")]
    public class VisualUnitsController : ControllerBase
    {

        /// <summary>
        /// Answers preflight OPTIONS requests for the {wsid}/{id} route. Unlike the GET and PUT
        /// actions on the same route, it has no RequiresAuthentication attribute, so a preflight
        /// needs no signed-in user.
        /// </summary>
        [Route("{wsid}/{id}")]
        [HttpOptions]
        public IActionResult GetVisualUnitsOptions()
        {
            // OptionsHeaderProvider adds the option headers through HttpContext, and EmptyResult
            // sends no body, so those headers are the whole answer. The other OPTIONS actions in
            // this controller follow the same two steps.
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Returns one visual unit with its creator and last-editor names and its formatted
        /// timestamps filled in. If GetVisualUnitDetails returns null for the id, the action throws
        /// a 404 FoundationsException instead of returning an empty object.
        /// </summary>
        [Route("{wsid}/{id}")]
        [HttpGet]
        [RequiresAuthentication]
        public VisualUnitApiDTO_VisualUnit GetVisualUnit(string wsid, int id) 
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_VisualUnit visualUnit = VisualUnitBL.GetVisualUnitDetails(id, loggedInUser);
            if (visualUnit != null)
            {
                // Both name lookups take the caller plus a stored user id: UserId gives the
                // creator name and UpdatedByUserId gives the last editor name.
                visualUnit.CreatedByFullName = VisualUnitBL.GetVUUserByFullName(loggedInUser, visualUnit.UserId);
                visualUnit.UpdatedByFullName = VisualUnitBL.GetVUUserByFullName(loggedInUser, visualUnit.UpdatedByUserId);
                // The display strings are set on the business DTO before it is handed to the
                // VisualUnitApiDTO_VisualUnit constructor, so they are already present when the
                // constructor receives it.
                visualUnit.LastUpdatedOnString = Helper.GetDateTimeFormattedActual(visualUnit.LastUpdatedOn);
                visualUnit.CreatedOnString = Helper.GetDateTimeFormattedActual(visualUnit.CreatedOn);
                VisualUnitApiDTO_VisualUnit visualUnitDto = new VisualUnitApiDTO_VisualUnit(visualUnit);
                return visualUnitDto;
            }
            // This line is reached only when no unit came back. The third argument is the hint
            // text stored under the same key as the message.
            throw new FoundationsException(HttpStatusCode.NotFound, "VISUAL UNIT NOT FOUND", VisualUnitBL.Validation_err_message_hints["VISUAL UNIT NOT FOUND"], false);
        }

        /// <summary>
        /// Saves new default display settings for an existing unit. Only five values are copied
        /// from the body into a fresh DTO: the id, viewer type, chart settings, chart switch and
        /// table settings. Any other fields the client sends are not passed on. Value carries the
        /// boolean that VisualUnitBL.ChangeVUDefaults returns.
        /// </summary>
        [Route("ChangeVUDefaults")]
        [HttpPost]
        [RequiresAuthentication]
        public ApiDTO_Bool ChangeVUDefaults([FromBody] VisualUnitApiDTO_VisualUnit DtoRequest)
        {
            ApiDTO_Bool response = new ApiDTO_Bool();

            // An id of 0 or below is treated as a missing unit. It raises a 404 before the user is
            // resolved or anything is saved.
            if (DtoRequest.VisualUnitId > 0) 
            {
                DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
                DTO_VisualUnit dTO_VisualUnit = new DTO_VisualUnit();
                dTO_VisualUnit.VisualUnitId = DtoRequest.VisualUnitId;
                dTO_VisualUnit.ViewerType = DtoRequest.ViewerType;
                dTO_VisualUnit.ChartSettings = DtoRequest.ChartSettings;
                dTO_VisualUnit.ChartSwitch = DtoRequest.ChartSwitch;
                dTO_VisualUnit.TableSettings = DtoRequest.TableSettings;

                response.Value = VisualUnitBL.ChangeVUDefaults(dTO_VisualUnit, loggedInUser);
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "VISUAL UNIT NOT FOUND", VisualUnitBL.Validation_err_message_hints["VISUAL UNIT NOT FOUND"], false);
            }

            return response;
        }

        /// <summary>
        /// Creates a new unit from form data by passing the submitted VisualUnitId and WorkspaceId
        /// to CreateVisualUnitInt. It then reloads the new unit to report its name, whether it is a
        /// single-value metric, and the unit object itself.
        /// </summary>
        [Route("Create")]
        [HttpPost]
        [RequiresAuthentication]
        public VisualUnitApiDTO_CreatVisualUnit CreateVisualUnit([FromForm] VisualUnitApiDTO_VisualUnit DtoRequest)
        {
            var response = new VisualUnitApiDTO_CreatVisualUnit();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            // Only VisualUnitId and WorkspaceId are read from the form for the create call. The
            // remaining form fields play no part in it.
            var serviceres = VisualUnitBL.CreateVisualUnitInt(DtoRequest.VisualUnitId, DtoRequest.WorkspaceId, loggedInUser);

            // The service messages are always copied first. On failure, the error added below is
            // appended after whatever the service already reported.
            response.MessageResults = serviceres.MessageResults;

            // A new id of 1 or more counts as success. Zero or a negative id means nothing was
            // created; for example, newVUId = -1 takes the else branch and leaves newVisualUnitId
            // unset.
            if (serviceres.newVUId >= 1)
            {
                response.newVisualUnitId = serviceres.newVUId;

                // The reload uses the "displaytime" string and two false flags.
                // SaveAsNewVisualUnit, EditSaveVisualUnit and GetVisualUnitParameters pass the
                // same arguments.
                DTO_VisualUnit visualUnit = VisualUnitBL.GetVisualUnit(serviceres.newVUId, loggedInUser, "displaytime", false, false);
                if (visualUnit != null)
                {
                    // isSingleVU is true only for SingleValueMetric. SingleValueReport and every
                    // other viewer type give false.
                    response.isSingleVU = visualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueMetric ? true : false;
                    response.newVU = visualUnit;
                    response.newVisualUnitName = visualUnit.Name;
                    visualUnit.PageNumber = 1;
                }
            }
            else
            {
                // The failure is reported as a Miscellaneous error in MessageResults, and the
                // response is still returned normally rather than thrown. Callers must inspect
                // MessageResults to detect it.
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Miscellaneous.ToString(), "VISUAL UNIT CAN NOT BE CREATED", Helper.Status.Error, string.Empty));
            }

            return response;
        }

        /// <summary>
        /// Returns information about a unit that is about to be edited: how many users and
        /// dashboards use it, whether its privacy may change, its measure list, and the role names
        /// of the dashboard given in the body. The dashboard name is echoed back from the request,
        /// not read from storage.
        /// </summary>
        [Route("CheckEditSave")]
        [HttpPost]
        [RequiresAuthentication]
        public VisualUnitApiDTO_CheckEditSaveVisualUnit CheckEditSaveVisualUnit([FromBody] VisualUnitApiDTO_Favourite DtoRequest)
        {
            var response = new VisualUnitApiDTO_CheckEditSaveVisualUnit();
            // An id of 0 or below throws a 404 before any lookup.
            if (DtoRequest.VisualUnitId > 0)
            {
                DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
                DTO_CheckEditSaveVU checkEditSaveVU = VisualUnitBL.CheckEditVisualUnit(DtoRequest.VisualUnitId, loggedInUser);
                var dashBoardId = DtoRequest.DashBoardId;

                // The roles of the dashboard are fetched even when CheckEditVisualUnit later turns
                // out to be null. A null role list leaves roleNames as an empty list.
                List<DTO_Role> roles = RoleDashBoardBL.GetDashBoardRoles(dashBoardId);
                List<string> roleNames = new List<string>();

                if(roles != null)
                {
                    foreach(DTO_Role role in roles)
                    {
                        roleNames.Add(role.Name);
                    }
                }

                // When no check data comes back, the response is returned with its default values
                // and without the role names or dashboard name.
                if(checkEditSaveVU != null)
                {
                    // Both usage counts are lowered by one from what the business layer reports.
                    // For example, UsersUsingVUs = 3 is sent back as usersUsingVUs = 2.
                    response.usersUsingVUs = checkEditSaveVU.UsersUsingVUs - 1;
                    response.dashBoardsUsingVUs = checkEditSaveVU.DashBoardsUsingVUs - 1;
                    response.allowPrivacyChange = checkEditSaveVU.allowPrivacyChange;
                    response.dashboardName = DtoRequest.DashBoardName;
                    response.roleNames = roleNames;
                    response.MeasureList = checkEditSaveVU.MeasureList;
                }
                

            }
            else
            {
                throw new FoundationsException(HttpStatusCode.NotFound, "VISUAL UNIT NOT FOUND", VisualUnitBL.Validation_err_message_hints["VISUAL UNIT NOT FOUND"], false);
            }

            return response;
        }

        /// <summary>
        /// Persists the caller's own viewer type, chart switch and chart settings for a unit
        /// through UserVisualUnitBL. It then returns the submitted form DTO as it arrived.
        /// </summary>
        [Route("{wsid}/{id}")]
        [HttpPut]
        [RequiresAuthentication]
        public VisualUnitApiDTO_VisualUnit UpdateVisualUnit([FromForm] VisualUnitApiDTO_VisualUnit visualUnit)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            if (visualUnit != null) 
            {
                Helper.VisualUnitViewerType viewerType = Helper.VisualUnitViewerType.ChartWithTable;
                viewerType = visualUnit.ViewerType;

        
                // Only four values go into the user-level save request: the unit id, viewer type,
                // chart switch and chart settings. Table settings from the form are not included.
                Request_SaveUserVisualUnitViewerType requestUserVisualUnit = new Request_SaveUserVisualUnitViewerType();
                requestUserVisualUnit.VisualUnitId = visualUnit.VisualUnitId;
                requestUserVisualUnit.UpdateViewerType = viewerType;
                requestUserVisualUnit.ChartSwitch = visualUnit.ChartSwitch;
                requestUserVisualUnit.ChartSettings = visualUnit.ChartSettings;
  
                Response_SaveUserVisualUnitViewerType responseUserVisualUnit = new Response_SaveUserVisualUnitViewerType();
                responseUserVisualUnit = UserVisualUnitBL.UpdateUserVisualUnitViewertype(requestUserVisualUnit, loggedInUser);
                return visualUnit;
            }
            else
            {
                // A null form body throws a 404 with the VISUAL UNIT NOT FOUND hint.
                throw new FoundationsException(HttpStatusCode.NotFound, "VISUAL UNIT NOT FOUND", VisualUnitBL.Validation_err_message_hints["VISUAL UNIT NOT FOUND"], false);
            }
        }

        /// <summary>
        /// Runs a unit and returns either table output or chart output in a single
        /// RunVisualUnitWithId_VisualUnit shape. It also sets a user-facing errorMessage when the
        /// unit has no filters or the run returns no rows.
        /// </summary>
        [Route("execute")]
        [HttpPost]
        [RequiresAuthentication]
        public RunVisualUnitWithId_VisualUnit VisualUnitsExecute([FromForm] VisualUnitApiDTO_VisualUnit visualUnit)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            RunVisualUnitWithId_VisualUnit result = new RunVisualUnitWithId_VisualUnit();

            // This set of viewer types must match MapToServiceObject. There, SingleValueMetric,
            // OnlyChart, SingleValueReport and OnlyTable build a RunVisualUnitWithId, which is the
            // type the explicit cast here expects. Adding a viewer type to one list but not the
            // other makes the cast throw at runtime.
            if (visualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueMetric || 
                visualUnit.ViewerType == Helper.VisualUnitViewerType.OnlyChart || 
                visualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueReport) //This run table is used
            {
                // The table call's third argument is false, the same value VisualUnitsExecuteTable
                // passes.
                result = RunVUWithIdApiDtoMapper((FoundationsResponse.RunVisualUnitWithId)RunVUBL.RunVisualUnitBase._RunVisualUnitTableWithId((FoundationsRequest.RunVisualUnitWithId)this.MapToServiceObject(visualUnit), loggedInUser, false));
            }
            else if (visualUnit.ViewerType == Helper.VisualUnitViewerType.OnlyTable)
            {
                result = RunVUWithIdApiDtoMapper((FoundationsResponse.RunVisualUnitWithId)RunVUBL.RunVisualUnitBase._RunVisualUnitTableWithId((FoundationsRequest.RunVisualUnitWithId)this.MapToServiceObject(visualUnit), loggedInUser, false));
            }
            else
            {
                // Every other viewer type, such as ChartWithTable, goes through the chart call
                // with its second argument set to true and is mapped by RunVUChartApiDtoMapper.
                result = RunVUChartApiDtoMapper((FoundationsResponse.RunVisualUnitChart)RunVUBL.RunVisualUnitBase._RunVisualUnitChart((FoundationsRequest.RunVisualUnitChart)this.MapToServiceObject(visualUnit), true, loggedInUser));
            }

            // The missing-filter message takes precedence over the no-data message; a unit with no
            // filters and no rows gets only the filter prompt. vuDetails and its FilterableList
            // must be non-null here, or reading the count throws.
            if (result.vuDetails.FilterableList.Count == 0)
            {
                result.errorMessage = "Please add at least one filter, typically with a date range, such as Date of Service.";
            }
            else if (Helper.IsNullOrEmpty(result.reportData))
            {
                result.errorMessage = "No data found.";
            }

            // This flag is set after the error checks and for every viewer type, so it is present
            // whichever run path was taken.
            result.IsVUExistAsSingleValueReport = VisualUnitBL.IsVUExistAsSingleValueReport(visualUnit.VisualUnitId);
            return result;
        }

        /// <summary>
        /// Copies the results of a table run into the API shape, one field at a time. Chart-only
        /// fields such as chartData, displayChart and filterList are left at their defaults.
        /// </summary>
        private RunVisualUnitWithId_VisualUnit RunVUWithIdApiDtoMapper(FoundationsResponse.RunVisualUnitWithId runVU)
        {
            RunVisualUnitWithId_VisualUnit runVUWithIdVU = new RunVisualUnitWithId_VisualUnit();

            runVUWithIdVU.vuDetails = runVU.vuDetails;
            runVUWithIdVU.dataDisplayAsHtml = runVU.dataDisplayAsHtml;
            runVUWithIdVU.actionsDisplayAsHtml = runVU.actionsDisplayAsHtml;
            runVUWithIdVU.paramsActionsDisplayAsHtml = runVU.paramsActionsDisplayAsHtml;
            runVUWithIdVU.totalRows = runVU.totalRows;
            runVUWithIdVU.viewerType = runVU.viewerType;
            runVUWithIdVU.pageNumber = runVU.pageNumber;
            runVUWithIdVU.pageSize = runVU.pageSize;
            runVUWithIdVU.totalPages = runVU.totalPages;
            runVUWithIdVU.isSingleVU = runVU.isSingleVU;
            runVUWithIdVU.chartVariationType = runVU.chartVariationType;
            runVUWithIdVU.availableChartTypes = runVU.availableChartTypes;
            runVUWithIdVU.sortColumn = runVU.sortColumn;
            runVUWithIdVU.sortOrder = runVU.sortOrder;
            runVUWithIdVU.tableSettings = runVU.tableSettings;
            runVUWithIdVU.sqlString = runVU.sqlString;
            runVUWithIdVU.IsEditAllowed = runVU.IsEditAllowed;
            // reportData is converted to a string by Helper.ConvertToString. VisualUnitsExecute
            // tests that string form for emptiness to decide on the "No data found." message.
            runVUWithIdVU.reportData = Helper.ConvertToString(runVU.reportData);

            // OfType keeps only elements of the named type and skips nulls, so drillThruDPList and
            // sortColumnList can come out shorter than their source lists. A null source list
            // throws here.
            runVUWithIdVU.drillThruDPList = runVU.drillThruDPList.OfType<DrillThruDP>().ToList();

            runVUWithIdVU.sortColumnList = runVU.sortColumnList.OfType<DTO_SortColDP>().ToList();
            return runVUWithIdVU;
        }

        /// <summary>
        /// Copies the results of a chart run. Unlike the table mapper, it sets no paging, sorting,
        /// table settings or reportData, so those keep the defaults of
        /// RunVisualUnitWithId_VisualUnit.
        /// </summary>
        private RunVisualUnitWithId_VisualUnit RunVUChartApiDtoMapper(FoundationsResponse.RunVisualUnitChart runVU)
        {
            RunVisualUnitWithId_VisualUnit runVUWithIdVU = new RunVisualUnitWithId_VisualUnit();

            runVUWithIdVU.displayChart = runVU.displayChart;
            runVUWithIdVU.vuDetails = runVU.vuDetails;
            runVUWithIdVU.actionsDisplayAsHtml = runVU.actionsDisplayAsHtml;
            runVUWithIdVU.paramsActionsDisplayAsHtml = runVU.paramsActionsDisplayAsHtml;
            runVUWithIdVU.totalRows = runVU.totalRows;
            runVUWithIdVU.viewerType = runVU.viewerType;
            runVUWithIdVU.availableChartTypes = runVU.availableChartTypes;
            runVUWithIdVU.chartVariationType = runVU.chartVariationType;
            runVUWithIdVU.chartData = runVU.chartData;
            runVUWithIdVU.exportChartFullUrl = runVU.exportChartFullUrl;
            runVUWithIdVU.maxCategoriesMessage = runVU.maxCategoriesMessage;

            // filterList is narrowed to FoundationsRequest.ChartFilter elements. This is the same
            // request type MapToServiceObject builds from the client's chart filters.
            runVUWithIdVU.filterList = runVU.filterList.OfType<FoundationsRequest.ChartFilter>().ToList();
            runVUWithIdVU.filterListAsHtml = runVU.filterListAsHtml;

            runVUWithIdVU.drillThruDPList = runVU.drillThruDPList.OfType<DrillThruDP>().ToList();

            runVUWithIdVU.chartSwitch = runVU.chartSwitch;
            runVUWithIdVU.chartSettings = runVU.chartSettings;
            runVUWithIdVU.isHeatmap = runVU.isHeatmap;
            runVUWithIdVU.sqlString = runVU.sqlString;
            runVUWithIdVU.heatmapRange = runVU.heatmapRange;
            runVUWithIdVU.enable3dView = runVU.enable3dView;

            return runVUWithIdVU;
        }

        /// <summary>
        /// Preflight OPTIONS answer for executeTable, following the same pattern as the other
        /// OPTIONS actions.
        /// </summary>
        [Route("executeTable")]
        [HttpOptions]
        public IActionResult VisualUnitsExecuteTableOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Binds the business request type directly from the form and returns the raw table result
        /// in HLResponse.data. It skips the mapping and error messages that VisualUnitsExecute
        /// adds.
        /// </summary>
        [Route("executeTable")]
        [HttpPost]
        [RequiresAuthentication]
        public HLResponse VisualUnitsExecuteTable([FromForm] FoundationsRequest.RunVisualUnitWithId clientDtoRequest)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            HLResponse response = new HLResponse();
            response.data = RunVUBL.RunVisualUnitBase._RunVisualUnitTableWithId(clientDtoRequest, loggedInUser, false);
            return response;
        }

        /// <summary>
        /// Preflight OPTIONS answer for executeChart, following the same pattern as the other
        /// OPTIONS actions.
        /// </summary>
        [Route("executeChart")]
        [HttpOptions]
        public IActionResult VisualUnitsExecuteChartOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        [Route("executeChart")]
        [HttpPost]
        [RequiresAuthentication]
        public HLResponse VisualUnitsExecuteChart([FromForm] FoundationsRequest.RunVisualUnitChart clientDtoRequest)
        {
            // The user is resolved with ControllerHelperUtils.getUserFromRequest rather than
            // ControllerHelper.GetLoggedInUser, which most actions here use. ExploreVisualUnit
            // uses the same helper as this action.
            DTO_User loggedInUser = ControllerHelperUtils.getUserFromRequest(Request);

            HLResponse response = new HLResponse();
            // The second argument is true, matching the chart call in VisualUnitsExecute.
            response.data = RunVUBL.RunVisualUnitBase._RunVisualUnitChart(clientDtoRequest, true, loggedInUser);

            return response;
        }
        /// <summary>
        /// Returns the action HTML and parameter-action HTML for a unit. When the unit exists as a
        /// single-value report, it also adds an entry set to true under the unit's id in
        /// isSingleValueReportDict. Otherwise the dictionary has no entry for the unit at all,
        /// rather than a false one.
        /// </summary>
        [Route("actions")]
        [HttpPost]
        [RequiresAuthentication]
        public VisualUnitApiDTO_Actions GetVisualUnitActions([FromForm] FoundationsRequest.RunVisualUnitWithId clientDtoRequest)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_Actions actions = RunVUBL.RunVisualUnitBase.getVisualUnitActions(clientDtoRequest, loggedInUser);
            VisualUnitApiDTO_Actions visualUnitActions = new VisualUnitApiDTO_Actions();
            visualUnitActions.actionsDisplayAsHtml = actions.actionsDisplayAsHtml;
            visualUnitActions.paramsActionsDisplayAsHtml = actions.paramsActionsDisplayAsHtml;

            if (VisualUnitBL.IsVUExistAsSingleValueReport(clientDtoRequest.visualUnitId))
            {
                visualUnitActions.isSingleValueReportDict.Add(clientDtoRequest.visualUnitId, true);
            }

            return visualUnitActions;
        }

        /// <summary>
        /// Builds the business request for VisualUnitsExecute from the API DTO. The return type is
        /// the shared ClientDtoRequest base, and the concrete type is chosen from the viewer type
        /// so that the caller's downcast succeeds.
        /// </summary>
        private FoundationsRequest.ClientDtoRequest MapToServiceObject(VisualUnitApiDTO_VisualUnit visualUnit)
        {
            if (visualUnit.ViewerType == Helper.VisualUnitViewerType.OnlyTable || 
                visualUnit.ViewerType == Helper.VisualUnitViewerType.OnlyChart || 
                visualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueMetric ||
                visualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueReport) 
            {
                // The table request carries paging, sorting and table settings, with SortColumn
                // and SortOrder passed as strings. tempVisualUnitId is normalized so that 0 and
                // all negatives become -1; for example, 0 becomes -1 and 57 stays 57.
                return new FoundationsRequest.RunVisualUnitWithId()
                {
                    dashBoardId = visualUnit.WorkspaceId,
                    visualUnitId = visualUnit.VisualUnitId,
                    tempVisualUnitId = visualUnit.TempVisualUnitId <= 0 ? -1 : visualUnit.TempVisualUnitId,
                    pageSize = visualUnit.PageSize,
                    pageNumber = visualUnit.PageNumber,
                    sortColumn = visualUnit.SortColumn.ToString(),
                    sortOrder = visualUnit.SortOrder.ToString(),
                    viewerTypeChanged = visualUnit.ViewerTypeChanged,
                    viewerType = (int)visualUnit.ViewerType,
                    forceRefresh = visualUnit.ForceRefresh,
                    tableSettings = visualUnit.TableSettings,
                    callerType = visualUnit.callerType
                };
            }
            else
            {
                // The chart request carries the chart filter, switch and settings instead of
                // paging and sorting. A null ChartFilter becomes an empty list, and each filter
                // keeps only MetaDataId and FilterValue. tempVisualUnitId is normalized to -1 the
                // same way as for tables.
                return new FoundationsRequest.RunVisualUnitChart()
                {
                    dashBoardId = visualUnit.WorkspaceId,
                    visualUnitId = visualUnit.VisualUnitId,
                    tempVisualUnitId = visualUnit.TempVisualUnitId <= 0 ? -1 : visualUnit.TempVisualUnitId,
                    viewerTypeChanged = visualUnit.ViewerTypeChanged,
                    viewerType = (int)visualUnit.ViewerType,
                    chartFilter =  visualUnit.ChartFilter != null ? visualUnit.ChartFilter.Select(filter => new FoundationsRequest.ChartFilter { metaDataId = filter.MetaDataId, filterValue = filter.FilterValue }).ToList() : new List<FoundationsRequest.ChartFilter>(),
                    chartSwitch = visualUnit.ChartSwitch,
                    chartSettings = visualUnit.ChartSettings,
                    forceRefresh = visualUnit.ForceRefresh,
                    callerType = visualUnit.callerType           
                }; 
            }
        }


        /// <summary>
        /// Preflight OPTIONS answer for Target, following the same pattern as the other OPTIONS
        /// actions.
        /// </summary>
        [HttpOptions]
        [Route("Target")]
        public IActionResult SaveVUTargetOption()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Saves a target for a measure of a unit. Depending on setKMI, it then creates a rubric
        /// tied to the saved target, or deletes the caller's existing rubric. The new target id is
        /// returned as defaultTargetId when a preset is changed or used, and as userTargetId
        /// otherwise.
        /// </summary>
        [Route("Target")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public VisualUnitApiDTO_Target SaveVUTarget([FromForm] VisualUnitApiDTO_Target target)
        {
            // MapVUTargetToRequest fills the base fields and throws when target is null. The lines
            // below also set TargetInputType, usePreset and SubVisualUnitId, which the mapper
            // leaves unset.
            Request_SaveVUTarget targetRequest = this.MapVUTargetToRequest(target);

            targetRequest.DefaultTargetId = target.defaultTargetId;
            targetRequest.UserTargetId = target.userTargetId;

            targetRequest.DashBoardId = target.dashBoardId;
            targetRequest.VisualUnitId = target.visualUnitId;
            targetRequest.MetaDataId = target.metaDataId;
            targetRequest.AggregateFunction = target.aggregateFunction;
            targetRequest.TargetType =  target.targetType;
            // A missing targetValue is sent as -1, the same fallback that GetValueOrDefault(-1)
            // gives in the mapper.
            targetRequest.TargetValue = target.targetValue.HasValue ? target.targetValue.Value : -1;
            targetRequest.changePreset =  target.changePreset;
            targetRequest.TargetInputType = Convert.ToInt32(target.TargetInputType);
            targetRequest.usePreset = target.usePreset;
            // A SubVisualUnitId of 0 or below is sent as -1; for example, 0 becomes -1 and 12
            // stays 12.
            targetRequest.SubVisualUnitId = target.subvisualUnitId <= 0 ? -1 : target.subvisualUnitId;

            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);


            Response_SaveVUTarget vuTargetResponse = TargetBL.SaveVUTarget(targetRequest, loggedInUser, target.DataType, true);

            TracerHelper.Info("Target saved successfully TargetId: " + vuTargetResponse.targetId.ToString(), "Platform", "SaveVUTarget");

            VisualUnitApiDTO_Target response = new VisualUnitApiDTO_Target();

            // A null result from the save raises a 500 with the TARGET DATA NOT SAVED hint.
            if (vuTargetResponse == null)
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "TARGET DATA NOT SAVED", TargetBL.Validation_err_message_hints["TARGET DATA NOT SAVED"], false);
            }
            
            if (vuTargetResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                // If either changePreset or usePreset is true, the id goes to defaultTargetId; for
                // example, changePreset = false with usePreset = true still fills defaultTargetId.
                // Only when both flags are false does the id go to userTargetId.
                if (target.changePreset || target.usePreset) response.defaultTargetId = vuTargetResponse.targetId;
                else response.userTargetId = vuTargetResponse.targetId;

                // The rubric DTO is linked to the target just saved through TargetId. DataType is
                // stored as the enum's name string.
                DTO_ModifyVURubric modifyVURubric = new DTO_ModifyVURubric();
                modifyVURubric.DashBoardId = target.dashBoardId;
                modifyVURubric.UserRubricId = target.userRubricId;
                modifyVURubric.VisualUnitId = target.visualUnitId;
                modifyVURubric.MetaDataId = target.metaDataId;
                modifyVURubric.DataType = target.DataType.ToString();
                modifyVURubric.AggregateFunction = target.aggregateFunction;
                modifyVURubric.emailnotify = target.emailNotifyOnce;
                modifyVURubric.TargetId = vuTargetResponse.targetId;

                // With setKMI set, the rubric's status overwrites the target status, so the
                // success check further down reflects the rubric save. A failed rubric save throws
                // instead of returning a response.
                if (target.setKMI)
                {
                    Response_ModifyVURubric responseVURubric = RubricBL.SaveVURubric(modifyVURubric, loggedInUser);
                    vuTargetResponse.Status.OperationStatus = responseVURubric.Status.OperationStatus;

                    if (responseVURubric.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {
                        TracerHelper.Info("Rubric saved successfully RubricId: " + responseVURubric.userRubricId.ToString(), "Platform", "SaveVUTarget");
                        response.userRubricId = responseVURubric.userRubricId;
                    }
                    else
                    {
                        TracerHelper.Error("Error in Saving Rubric: Invalid Operation", "Platform", "SaveVUTarget");
                        throw new FoundationsException("Error in Saving Rubric: " + responseVURubric.Status.OperationStatus.ToString(),"Invalid Operation", false);
                    }
                }
                else if (!target.setKMI && !target.changePreset && target.userRubricId > 0)
                {
                    // Without setKMI, an existing rubric (userRubricId > 0) is removed unless a
                    // preset is being changed. The delete passes the previous userTargetId from
                    // the form, not the id of the target just saved.
                    modifyVURubric.TargetId = target.userTargetId;
                    modifyVURubric.UserRubricId = target.userRubricId;
                    modifyVURubric.DeleteUserRubric = true;

                    Response_ModifyVURubric responseVURubric = RubricBL.DeleteVURubric(modifyVURubric, loggedInUser);

                }
            }

            // On success, the response returns the target's messages. On failure, if the business
            // status holds messages, they are thrown as a 412 whose detail list holds each
            // message's text. With no messages, a TARGET DATA NOT SAVED error is appended and the
            // response is returned normally.
            if (vuTargetResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                response.MessageResults = vuTargetResponse.MessageResults;
            }
            else
            {
                if (vuTargetResponse.Status.MessageResults.Count > 0)
                {
                    throw new FoundationsException(HttpStatusCode.PreconditionFailed, "TARGET DATA NOT VALID", vuTargetResponse.Status.MessageResults.Select(m => m.Value.Message).ToList(), false);
                }

                response.MessageResults = vuTargetResponse.MessageResults;
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Target.ToString(), "TARGET DATA NOT SAVED", Helper.Status.Error, string.Empty));
            }

            return response;
        }

        /// <summary>
        /// Copies the base target fields into a Request_SaveVUTarget. A missing targetValue becomes
        /// -1.
        /// </summary>
        private Request_SaveVUTarget MapVUTargetToRequest(VisualUnitApiDTO_Target target)
        {
            if (target != null)
            {
                Request_SaveVUTarget request = new Request_SaveVUTarget()
                {
                    DefaultTargetId = target.defaultTargetId,
                    UserTargetId = target.userTargetId,
                    DashBoardId = target.dashBoardId,
                    VisualUnitId = target.visualUnitId,
                    MetaDataId = target.metaDataId,
                    AggregateFunction = target.aggregateFunction,
                    TargetType = target.targetType,
                    TargetValue = target.targetValue.GetValueOrDefault(-1),
                    changePreset = target.changePreset
                };
                return request;
            }


            // A null target throws TARGET DATA NOT VALID, so SaveVUTarget never continues with a
            // null request.
            throw new FoundationsException("TARGET DATA NOT VALID", TargetBL.Validation_err_message_hints["TARGET DATA NOT VALID"], false);
        }

        /// <summary>
        /// Deletes a target and, when the caller has a rubric and a target id is known, removes or
        /// adjusts that rubric as well. Every exception raised inside the try block is caught and
        /// returned as an error MessageResult, including the ones thrown deliberately below. These
        /// failures therefore come back in the response body instead of as an error status.
        /// </summary>
        [Route("{vuId}/DeleteTarget")]
        [HttpDelete]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_Bool DeleteVUTarget([FromForm] VisualUnitApiDTO_Target target)
        {
            ApiDTO_Bool response = new ApiDTO_Bool();
            try
            {
                Request_DeleteVUTarget targetRequest = new Request_DeleteVUTarget();

                DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
                targetRequest.VisualUnitId = target.visualUnitId;
                targetRequest.MetaDataId = target.metaDataId;
                targetRequest.AggregateFunction = target.aggregateFunction;
                targetRequest.userTargetId = target.userTargetId;
                targetRequest.changePreset = target.changePreset;
                targetRequest.usePreset = target.usePreset;
                targetRequest.defaultTargetId = target.defaultTargetId;
                // A SubVisualUnitId of 0 or below is sent as -1, as in SaveVUTarget.
                targetRequest.SubVisualUnitId = target.subvisualUnitId <= 0 ? -1 : target.subvisualUnitId;
                Response_SaveVUTarget vuTargetResponse = TargetBL.DeleteVUTarget(targetRequest, loggedInUser);
                // Rubric handling runs only when three things hold: the delete succeeded,
                // userRubricId > 0, and either defaultTargetId or userTargetId is positive. For
                // example, userRubricId = 4 with both target ids at 0 fails this check and the
                // next one, so it reaches the final else and throws.
                if (vuTargetResponse.Status.OperationStatus == MessageStatus.StatusType.Success && (target.userRubricId > 0) && (targetRequest.defaultTargetId > 0 || targetRequest.userTargetId > 0))
                {

                    DTO_ModifyVURubric modifyVURubric = new DTO_ModifyVURubric();
                    // With changePreset, the rubric call uses the default target and
                    // DeleteUserRubric = false. Otherwise it uses the user target and marks the
                    // rubric for deletion.
                    if (target.changePreset)
                    {
                        modifyVURubric.TargetId = target.defaultTargetId;
                        modifyVURubric.DeleteUserRubric = false;
                    }
                    else if(!target.changePreset && target.userRubricId > 0)
                    {
                        modifyVURubric.TargetId = target.userTargetId;
                        modifyVURubric.DeleteUserRubric = true;
                    }


                    modifyVURubric.UserRubricId = target.userRubricId;
                    modifyVURubric.VisualUnitId = targetRequest.VisualUnitId;
                    modifyVURubric.MetaDataId = targetRequest.MetaDataId;
                    Response_ModifyVURubric responseVURubric = RubricBL.DeleteVURubric(modifyVURubric, ControllerHelper.GetLoggedInUser(Request));

                    if(responseVURubric.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {
                        response.MessageResults = vuTargetResponse.MessageResults;
                        // This path is only reached after the target status was Success, so Value
                        // is true here.
                        response.Value = (vuTargetResponse.Status.OperationStatus == MessageStatus.StatusType.Success);
                    }
                    else
                    {
                        throw new FoundationsException("Exception while Deleting Rubric: " + target.userRubricId.ToString(),
                            "Please check your input.", false);
                    }

                }
                else if (vuTargetResponse.Status.OperationStatus == MessageStatus.StatusType.Success && target.userRubricId <= 0)
                {
                    // With no rubric attached, success is reported straight from the target
                    // delete.
                    response.MessageResults = vuTargetResponse.MessageResults;
                    response.Value = (vuTargetResponse.Status.OperationStatus == MessageStatus.StatusType.Success);
                }
                else
                {
                    // A failed target delete ends up here. The catch below turns the exception
                    // into a message in the response.
                    throw new FoundationsException("Exception while Deleting Target: " + target.userTargetId.ToString(),
                        "Please check your input.", false);
                }

            }
            catch(Exception ex)
            {
                // The caught exception's message becomes the text of a Target-type error. Value
                // keeps whatever default the new ApiDTO_Bool was given.
                response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.Target.ToString(), ex.Message, Helper.Status.Error, ex.StackTrace));
            }

            return response;
        }

        /// <summary>
        /// Preflight OPTIONS answer for favourite, following the same pattern as the other OPTIONS
        /// actions.
        /// </summary>
        [Route("favourite")]
        [HttpOptions]
        public IActionResult AddToFavouriteOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Adds the unit to the caller's favourites and echoes the form back on success. A false
        /// result from the business layer throws FAILED TO ADD TO FAVOURITE.
        /// </summary>
        [Route("favourite")]
        [HttpPut]
        [RequiresAuthentication]
        public VisualUnitApiDTO_Favourite AddToFavourite([FromForm] VisualUnitApiDTO_Favourite favourite)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            bool res = UserVisualUnitBL.AddToFavVisualUnit(favourite.VisualUnitId, loggedInUser);
            if (res)
            {
                return favourite;
            }
            throw new FoundationsException("FAILED TO ADD TO FAVOURITE", VisualUnitBL.Validation_err_message_hints["FAILED TO ADD TO FAVOURITE"], false);

        }


        /// <summary>
        /// Removes a unit from favourites through DashBoardDetailBL.RemoveVisualUnitFromDashBoard,
        /// passing the unit id with the fixed arguments -2 and true. Only a Success status returns
        /// the form; any other status throws.
        /// </summary>
        [Route("favourite")]
        [HttpDelete]
        [RequiresAuthentication]
        public VisualUnitApiDTO_Favourite RemoveFromFavourite([FromForm] VisualUnitApiDTO_Favourite visualUnit)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            var res = DashBoardDetailBL.RemoveVisualUnitFromDashBoard(visualUnit.VisualUnitId, -2, ControllerHelper.GetLoggedInUser(Request), true);
            if(res.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                return visualUnit;
            }

            throw new FoundationsException("FAILED TO REMOVE FROM FAVOURITE", VisualUnitBL.Validation_err_message_hints["FAILED TO REMOVE FROM FAVOURITE"], false); ;

        }

        /// <summary>
        /// The OPTIONS route is written as "toggleemail" and the PUT route as "ToggleEmail".
        /// ASP.NET Core route matching ignores case, so both match the same path.
        /// </summary>
        [Route("toggleemail")]
        [HttpOptions]
        public IActionResult ToggleEmailNotificationsOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }

        /// <summary>
        /// Turns email notifications for a unit on or off for the caller, but refuses when the unit
        /// is organized by metadata flagged as PII. Both outcomes come back as text in Value: the
        /// refusal names the PII metadata, and a completed toggle returns "Success". An id of 0 or
        /// below throws a 500.
        /// </summary>
        [Route("ToggleEmail")]
        [HttpPut]
        [RequiresAuthentication]
        public ApiDTO_String ToggleEmailNotifications([FromForm] VisualUnitApiDTO_ToggleEmail visualUnit)
        {
            ApiDTO_String result = new ApiDTO_String();
            if (visualUnit.VisualUnitId > 0)
            {
                DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);

                // IsExistPIIMetadata returns the name of the PII metadata. A null or empty name
                // means there is none, so the toggle goes ahead.
                string strpiivuMetaDataName = VisualUnitBL.IsExistPIIMetadata(visualUnit.VisualUnitId);
                if(!String.IsNullOrEmpty(strpiivuMetaDataName))
                {
                    result.Value = string.Format("This report is currently organized by {0} which has been flagged as Personally Identifiable Information (PII). Subscriptions can only be set for reports that are not organized by PII - to subscribe to this report please remove this organizer.", strpiivuMetaDataName);
                }
                else
                {
                    DTO_ToggleEmail dTO_ToggleEmail = new DTO_ToggleEmail();
                    dTO_ToggleEmail.VisualUnitId = visualUnit.VisualUnitId;
                    dTO_ToggleEmail.Toggle = visualUnit.Toggle;

                    UserVisualUnitBL.ToggleVUInEmailNotifications(dTO_ToggleEmail, loggedInUser);
                    result.Value = "Success";
                }
            }
            else
            {
                throw new FoundationsException(HttpStatusCode.InternalServerError, "TOGGLE EMAIL FAILED", VisualUnitBL.Validation_err_message_hints["TOGGLE EMAIL FAILED"], false);
            }

            return result;
        }

        /// <summary>
        /// Deletes a unit in Helper.DeleteMode.All, passing the dashboard id and privacyLock taken
        /// from the form.
        /// </summary>
        [Route("DeleteVisualUnit")]
        [HttpDelete]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_Bool DeleteVisualUnit([FromForm] VisualUnitApiDTO_DeleteVisualUnit VisualUnit)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_DeleteVisualUnit deleteVisualUnit = new DTO_DeleteVisualUnit();
            deleteVisualUnit.DashBoardId = VisualUnit.DashBoardId;
            deleteVisualUnit.VisualUnitId = VisualUnit.VisualUnitId;
            deleteVisualUnit.Mode = Helper.DeleteMode.All;
            deleteVisualUnit.privacyLock = VisualUnit. privacyLock;
            ApiDTO_Bool response = new ApiDTO_Bool();
            response.MessageResults = VisualUnitBL.DeleteVisualUnit(deleteVisualUnit,loggedInUser);
            // Value is true only when the business layer returns no messages. For example, a
            // single returned message gives Value = false, with that message in MessageResults.
            response.Value = response.MessageResults.Count == 0;
            return response;
        }

        /// <summary>
        /// Lists the aggregate functions available for a data type, measure and category.
        /// </summary>
        [Route("GetAggregateList")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public VisualUnitApiDTO_MetaDataAggregateList GetAggregateList([FromBody] VisualUnitApiDTO_GetAggregateList AggregateList)
        {
            VisualUnitApiDTO_MetaDataAggregateList response = new VisualUnitApiDTO_MetaDataAggregateList();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            // hlDataType arrives as a client value and is parsed into Helper.HLDataType by
            // Helper.EnumParse before the lookup.
            response.AggregateList = MetaDataBL.GetAggregateList(Helper.EnumParse<Helper.HLDataType>(AggregateList.hlDataType), AggregateList.hlMeasureId, AggregateList.categoryName);

            if (response != null)
            {
                return response;
            }
            throw new FoundationsException(HttpStatusCode.InternalServerError, "WORKSPACE NOT CREATED", DashBoardBL.Validation_err_message_hints["WORKSPACE NOT CREATED"], false);
        }


        /// <summary>
        /// Searches the units visible to the caller and projects each one to its id, name,
        /// description and viewer type.
        /// </summary>
        [Route("search")]
        [RequiresAuthentication]
        [HttpPost]
        public List<VisualUnitApiDTO_minimalVisualUnit> GetAllVisualUnits([FromForm] ApiDTO_Search search)
        {
            FoundationsRequest.GetAllVisualUnits request = new FoundationsRequest.GetAllVisualUnits();
            // The search text is used only when searchCriteria is exactly "searchString", and the
            // comparison is case-sensitive. Any other criteria leave searchstring at the request's
            // default. A null searchValue becomes an empty string.
            if (search.searchCriteria == "searchString")
            {
                request.searchstring = search.searchValue == null? "" : search.searchValue;
            }
            return VisualUnitBL.GetAllVisualUnits(request, ControllerHelper.GetLoggedInUser(Request)).Select(x => new VisualUnitApiDTO_minimalVisualUnit { id = x.id, name = x.name, description = x.description, viewerType = x.viewerType }).ToList();
        }




        /// <summary>
        /// Saves a new unit built from the client's measures, filters, and row and column
        /// dimensions. Drill-thru sets are copied from the source unit unless the client changed
        /// them. The new unit is then reloaded to return its name, viewer type and info HTML.
        /// </summary>
        [HttpPost]
        [Route("SaveAsNewVU")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public VisualUnitApiDTO_SaveAsNewVisualUnit SaveAsNewVisualUnit([FromBody]VisualUnitApiDTO_SaveAsNewVisualUnit reqVisualUnitData)
		{
			
            VisualUnitApiDTO_SaveAsNewVisualUnit response = new VisualUnitApiDTO_SaveAsNewVisualUnit();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);

            DTO_VisualUnit VU = new DTO_VisualUnit();
            DTO_VisualUnit originalvisualunit = new DTO_VisualUnit();

            // The source unit, loaded by the request id, is used only to look up drill-thru set
            // ids for matching measures. Its MeasureList is read whenever changeddrillthruset is
            // false.
            originalvisualunit = VisualUnitBL.GetVisualUnit(reqVisualUnitData.id);

            // The new unit is sent with VisualUnitId -1 rather than the source id, and Preview is
            // "N". The caller becomes both the creator and the last editor.
            VU.VisualUnitId = -1;
            VU.Name = reqVisualUnitData.name;
            VU.Description = reqVisualUnitData.description;
            // viewerType and privacyLock arrive as integers and are cast directly to their enums.
            // The cast accepts any integer without checking it against the defined values.
            VU.ViewerType = (Helper.VisualUnitViewerType)(reqVisualUnitData.viewerType);
            VU.Preview = "N";
            VU.AllowDrillThru = reqVisualUnitData.allowDrillThru;
            VU.PrivacyLock = (Helper.PrivacyLock)reqVisualUnitData.privacyLock;
            VU.RefreshInterval = reqVisualUnitData.refreshInterval;
            VU.IsEnabledAutoNavigation = reqVisualUnitData.IsEnabledAutoNavigation;
            VU.DrillthruPageSize = reqVisualUnitData.DrillthruPageSize;
            VU.UserId = loggedInUser.Id; //Set as created by user 
            VU.UpdatedByUserId = loggedInUser.Id; //Set as last edited by user

            List<DTO_VisualUnitDetail> MeasureVUDetails = new List<DTO_VisualUnitDetail>();
            // Entries with an id of 0 or below are skipped in all four loops, so they never become
            // details.
            foreach (VisualUnitApiDTO_ExploreMeasure measure in reqVisualUnitData.measures)
            {
                if (measure.id > 0)
                {
                    DTO_VisualUnitDetail MeasureVUDetail = new DTO_VisualUnitDetail();
                    MeasureVUDetail.MetaDataId = measure.id;
                    // Each loop tags its details with one code: "M" for entries from measures, "F"
                    // from filterable, "X" from dimensionRow and "Y" from dimensionCol.
                    MeasureVUDetail.AxisType = "M";
                    MeasureVUDetail.AggregateFunction = Helper.EnumParse<Helper.HLAggregateFunction>(measure.aggregateFunction);
                    MeasureVUDetail.AggregateFunctionName = MeasureVUDetail.AggregateFunction.ToString();
                    MeasureVUDetail.DisplayOrder = measure.displayOrder;
                    MeasureVUDetail.AxisSubType = 0;
                    // axisSubType 1 becomes BusinessMetric and stores the business parameter id.
                    // axisSubType 2 becomes SingleValueReport and stores the report id. Any other
                    // value leaves AxisSubType at 0 and sets neither id.
                    if (measure.axisSubType == 1)
                    {
                        MeasureVUDetail.AxisSubType = Helper.AxisSubType.BusinessMetric;
                        MeasureVUDetail.BusinessParameterId = measure.businessParameterId;
                    }
                    else if (measure.axisSubType == 2)
                    {
                        MeasureVUDetail.AxisSubType = Helper.AxisSubType.SingleValueReport;
                        MeasureVUDetail.SingleValueReportId = measure.singleValueReportId;
                    }
                    // When the drill-thru set was not changed, each measure takes the
                    // DrillThruSetId of the source measure with the same metadata id and aggregate
                    // function; if none matches, it keeps its default. When it was changed, every
                    // measure gets the single drillthrusetId from the request.
                    if (!reqVisualUnitData.changeddrillthruset)
                    {
                        var mea = originalvisualunit.MeasureList.Where(mitem => mitem.MetaDataId == measure.id 
                        && mitem.AggregateFunction == Helper.EnumParse<Helper.HLAggregateFunction>(measure.aggregateFunction)).FirstOrDefault();
                        if (mea != null)
                        {
                            MeasureVUDetail.DrillThruSetId = mea.DrillThruSetId;
                        }
                    }
                    else
                    {
                        MeasureVUDetail.DrillThruSetId = reqVisualUnitData.drillthrusetId;
                    }

                    MeasureVUDetails.Add(MeasureVUDetail);
                }

            }
            VU.MeasureList = MeasureVUDetails;

            List<DTO_VisualUnitDetail> FilterVUDetails = new List<DTO_VisualUnitDetail>();

            foreach (VisualUnitApiDTO_ExploreFilterable filterable in reqVisualUnitData.filterable)
            {
                if (filterable.id > 0)
                {
                    DTO_VisualUnitDetail FilterVUDetail = new DTO_VisualUnitDetail();
                    FilterVUDetail.MetaDataId = filterable.id;
                    FilterVUDetail.AxisType = "F";
                    FilterVUDetail.DisplayOrder = filterable.displayOrder;
                    FilterVUDetail.FilterValue = filterable.filterValue;
                    // filterValueListId is turned into a string and parsed as an int. Anything
                    // that does not parse falls back to 0; for example, 12 gives 12 and "abc"
                    // gives 0.
                    if (int.TryParse(filterable.filterValueListId.ToString(), out var _temp_internal_types_filterlookup))
                        FilterVUDetail._internal_types_filterlookup = _temp_internal_types_filterlookup;
                    else
                        FilterVUDetail._internal_types_filterlookup = 0;
                    FilterVUDetail.FilterDisplayText = filterable.filterDisplayText;
                    ControllerHelperUtils.ParseFilterValueAndOptions(FilterVUDetail, filterable);
                    FilterVUDetails.Add(FilterVUDetail);
                }
            }
            VU.FilterableList = FilterVUDetails;

            List<DTO_VisualUnitDetail> XVUColDetails = new List<DTO_VisualUnitDetail>();

            foreach (VisualUnitApiDTO_ExploreDimensionRow xdr in reqVisualUnitData.dimensionRow)
            {
                if (xdr.id > 0)
                {
                    DTO_VisualUnitDetail XVUColDetail = new DTO_VisualUnitDetail();
                    XVUColDetail.MetaDataId = xdr.id;
                    XVUColDetail.AxisType = "X";
                    XVUColDetail.DisplayOrder = xdr.displayOrder;
                    // MetaDataBin must already be non-null on a new DTO_VisualUnitDetail, because
                    // its Id is assigned directly. The same holds for the Y loop below.
                    XVUColDetail.MetaDataBin.Id = xdr.metaDataBinId;
                    XVUColDetails.Add(XVUColDetail);
                }

            }
            VU.XAxisList = XVUColDetails;

            List<DTO_VisualUnitDetail> YVUColDetails = new List<DTO_VisualUnitDetail>();

            foreach (VisualUnitApiDTO_ExploreDimensionCol ydr in reqVisualUnitData.dimensionCol)
            {
                if (ydr.id > 0)
                {

                    DTO_VisualUnitDetail YVUColDetail = new DTO_VisualUnitDetail();
                    YVUColDetail.MetaDataId = ydr.id;
                    YVUColDetail.AxisType = "Y";
                    YVUColDetail.DisplayOrder = ydr.displayOrder;
                    YVUColDetail.MetaDataBin.Id = ydr.metaDataBinId;
                    YVUColDetails.Add(YVUColDetail);
                }

            }
            VU.YAxisList = YVUColDetails;

            // The new unit is saved under reqVisualUnitData.dashBoardId. Its outcome is judged
            // only from Status.OperationStatus.
            var visualUnitRes = VisualUnitBL.SaveAsNewVisualUnit(VU, reqVisualUnitData.dashBoardId, loggedInUser);

            if (visualUnitRes.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                // The new id and viewer type come from the save result, not from the request, so
                // the business layer can change the viewer type.
                var newViusalUnit = visualUnitRes.NewVisualUnitId;
                response.MessageResults = visualUnitRes.MessageResults;
                response.newVisualUnitId = newViusalUnit;
                response.viewerTypeResponse = visualUnitRes.ViewerType;
                response.viewerType = (int)visualUnitRes.ViewerType;

                DTO_VisualUnit newVU = VisualUnitBL.GetVisualUnit(newViusalUnit, loggedInUser, "displaytime", false, false);


                if (newVU != null)
                {
                    response.name = newVU.Name;
                    // Single-value metrics get their info HTML from BuildSingleVisualUnitInfo.
                    // Every other viewer type uses BuildVisualUnitInfo with false.
                    response.isSingleVU = newVU.ViewerType == Helper.VisualUnitViewerType.SingleValueMetric ? true : false;
                    if (response.isSingleVU)
                    {
                        response.visualUnitInfoAsHtml = ControllerHelperUtils.BuildSingleVisualUnitInfo(loggedInUser, newVU);
                    }
                    else
                    {
                        response.visualUnitInfoAsHtml = ControllerHelperUtils.BuildVisualUnitInfo(loggedInUser, newVU, false);
                    }
                }
            }
            else
            {
                // On failure, each business message is added again as a DataVisualization error
                // with "VISUAL UNIT CANNOT BE UPDATED" as its detail. The original field types of
                // the messages are not kept.
                foreach (MessageResult messageResult in visualUnitRes.MessageResults)
                {
                    response.MessageResults.Add(new MessageResult(Helper.MessageResultFieldTypes.DataVisualization.ToString(), messageResult.Message, Helper.Status.Error, "VISUAL UNIT CANNOT BE UPDATED"));
                }
            }


            return response;
        }

        /// <summary>
        /// Lists the caller's snapshots for a unit, copying only Guid, VisualUnit and VisualUnitId
        /// from each. The body reuses the ToggleEmail DTO only for its VisualUnitId.
        /// </summary>
        [Route("GetSnapshotGuids")]
        [HttpPost]
        [RequiresAuthentication]
        public VisualUnitApiDTO_GetSnapshotGuids GetSnapshotGuids([FromBody] VisualUnitApiDTO_ToggleEmail Resquest)
        {
            DTO_User LoggedInUser = ControllerHelper.GetLoggedInUser(Request);
            VisualUnitApiDTO_GetSnapshotGuids response = new VisualUnitApiDTO_GetSnapshotGuids();
  
            var res = SnapshotBL.GetSnapshotGuids(Resquest.VisualUnitId, LoggedInUser);
            foreach (var item in res)
            {
                DTO_SnapshotForFeed DTO = new DTO_SnapshotForFeed();
                DTO.Guid = item.Guid;
                DTO.VisualUnit = item.VisualUnit;
                DTO.VisualUnitId = item.VisualUnitId;
                response.SnapshotGuids.Add(DTO);
            }            
            if (response != null)
            {
                return response;
            }

            throw new FoundationsException("FAILED TO LOAD SNAPSHOTS", VisualUnitBL.Validation_err_message_hints["FAILED TO LOAD SNAPSHOTS"], false);

        }


        /// <summary>
        /// Adds a note to a snapshot of a unit, identified by the unit id and the snapshot guid.
        /// </summary>
        [Route("AddNewSnapshotNote")]
        [HttpPost]
        [RequiresAuthentication]
        public VisualUnitApiDTO_AddNewSnapshotNoteIds AddNewSnapshotNote([FromForm] VisualUnitApiDTO_AddNewNote Resquest)
        {
            VisualUnitApiDTO_AddNewSnapshotNoteIds response = new VisualUnitApiDTO_AddNewSnapshotNoteIds();
            DTO_User LoggedInUser = ControllerHelper.GetLoggedInUser(Request);
            DTO_SnapshotNote_Details DTO = new DTO_SnapshotNote_Details();
            DTO.Note = Resquest.note;
            DTO.VisualUnitId = Resquest.visualUnitId;
            DTO.SnapshotGuid = Resquest.snapshotGuid;

            // A null result means the note was not added, and the action throws. Otherwise it
            // returns the new note's numeric id and guid.
            var res = SnapshotBL.AddNewSnapshotNote(DTO, LoggedInUser);
            if (res != null)
            {
                response.SnapshotNoteId = res.Id;
                response.SnapshotNoteGuid = res.NoteGuid;
                return response;
            }

            throw new FoundationsException("FAILED TO ADD SNAPSHOT NOTE", VisualUnitBL.Validation_err_message_hints["FAILED TO ADD SNAPSHOT NOTE"], false);

        }

        /// <summary>
        /// The parameter named Request hides ControllerBase.Request. The HTTP request is therefore
        /// reached as this.Request when resolving the user, while Request in the rest of the method
        /// means the form DTO.
        /// </summary>
        [Route("DeleteSnapshotNote")]
        [HttpDelete]
        [RequiresAuthentication]
        public SnapshotApiDTO_GetSnapshot DeleteSnapshotNote([FromForm] VisualUnitApiDTO_DeleteSnapshotNote Request)
        {
            SnapshotApiDTO_GetSnapshot snapshot = new SnapshotApiDTO_GetSnapshot();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(this.Request);
            DTO_DeleteSnapshotNote delNote = new DTO_DeleteSnapshotNote();
            if (Request != null)
            {
                delNote.visualUnitId = Request.visualUnitId;
                delNote.snapshotGuid = Request.snapshotGuid;
                delNote.noteGuid = Request.noteGuid;
                var res = SnapshotBL.DeleteSnapshotNote(delNote, loggedInUser);
                // notesCount holds the number that DeleteSnapshotNote returns. The rest of the
                // snapshot DTO stays at its defaults.
                snapshot.notesCount = res;
                return snapshot;

            }
            throw new FoundationsException("FAILED TO DELETE SNAPSHOT NOTE", VisualUnitBL.Validation_err_message_hints["FAILED TO DELETE SNAPSHOT NOTE"], false);
        }

        /// <summary>
        /// The parameter named Request hides ControllerBase.Request here as well, which is why the
        /// user is resolved through this.Request.
        /// </summary>
        [Route("DeleteSnapshot")]
        [HttpDelete]
        [RequiresAuthentication]
        public VisualUnitApiDTO_DeleteSnapshot DeleteSnapshot([FromForm] VisualUnitApiDTO_DeleteSnapshot Request)
        {
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(this.Request);
            DTO_SnapshotNote_Details notes = new DTO_SnapshotNote_Details();
            // The visual unit id goes into the Id field of the note-details DTO, and that DTO is
            // what SnapshotBL.DeleteSnapshot receives. A true result echoes the form back; false
            // throws.
            notes.Id = Request.visualUnitId;
            notes.SnapshotGuid = Request.snapshotGuid;
            var res = SnapshotBL.DeleteSnapshot(notes, loggedInUser);

            if (res)
            {
                return Request;
            }

            throw new FoundationsException("FAILED TO DELETE SNAPSHOT", VisualUnitBL.Validation_err_message_hints["FAILED TO DELETE SNAPSHOT"], false);
        }


      
        
        /// <summary>
        /// Saves edits to an existing unit. It builds Request_EditSaveVisualUnit from the client's
        /// metadata, settings and axis lists, calls EditSaveVisualUnit, and on success reloads the
        /// unit to return its full details and tooltip. Two side steps also happen on success: a
        /// drill-thru set chosen in preview is applied to one measure, and a temporary unit
        /// belonging to the caller is deleted.
        /// </summary>
        [HttpPut]
        [Route("EditSaveVU")]
        [RequiresAuthentication]
        public VisualUnitApiDTO_EditSaveVisualUnit EditSaveVisualUnit([FromBody]VisualUnitApiDTO_EditSaveVisualUnit reqVisualUnitData)
        {
            VisualUnitApiDTO_EditSaveVisualUnit response = new VisualUnitApiDTO_EditSaveVisualUnit();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            var VUId = reqVisualUnitData.id;

            Request_EditSaveVisualUnit editSaveVURequest = new Request_EditSaveVisualUnit();

            List<DDTO_DrillThruSet> drillThruSetsList = reqVisualUnitData.measures.Select(x => VisualUnitDrillThruBL.GetDrillThruSet(-1, x.id)).Where(y => y != null).ToList();
            bool singleValue = drillThruSetsList.Select(x => x.Id).Distinct().Count() == 1 ? false : true;
            DTO_VisualUnitDetail VUDe = new DTO_VisualUnitDetail();
            // When vuDeId is -1, no drill-thru detail is read here or applied after the save. Any
            // other value reads VUDe now, before the save, so that it can be applied once the save
            // succeeds.
            if (reqVisualUnitData.vuDeId != -1)
            {
                VUDe = VisualUnitDrillThruBL.setDrillThruSetDefaultFromPreview(VUId, reqVisualUnitData.vuDeId);
            }

            editSaveVURequest.VisualUnitId = VUId;
            editSaveVURequest.VisualUnit.VisualUnitId = VUId;
            editSaveVURequest.VisualUnit.Name = reqVisualUnitData.name;
            // A null description is stored as an empty string.
            editSaveVURequest.VisualUnit.Description = reqVisualUnitData.description == null ? string.Empty : reqVisualUnitData.description;
            editSaveVURequest.VisualUnit.ViewerType = singleValue ? Helper.VisualUnitViewerType.SingleValueMetric : (Helper.VisualUnitViewerType)reqVisualUnitData.viewerType;
            editSaveVURequest.VisualUnit.Preview = "N";
            editSaveVURequest.VisualUnit.RefreshInterval = reqVisualUnitData.refreshInterval;
            editSaveVURequest.VisualUnit.PrivacyLock = (Helper.PrivacyLock)reqVisualUnitData.privacyLock;
            editSaveVURequest.VisualUnit.AllowDrillThru = reqVisualUnitData.allowDrillThru;
            editSaveVURequest.VisualUnit.UserId = -1;
            editSaveVURequest.VisualUnit.UpdatedByUserId = loggedInUser.Id;
            editSaveVURequest.DashBoardId = reqVisualUnitData.DashBoardId;

            // Each settings object is always created, even when the client sent none. In that case
            // the business layer receives an object with default values, never null.
            editSaveVURequest.updateChartSettings = new DTO_ChartSettings();
            if (reqVisualUnitData.saveChartSettings != null)
            {
                editSaveVURequest.updateChartSettings.ApplySettings = reqVisualUnitData.saveChartSettings.ApplySettings;
                editSaveVURequest.updateChartSettings.showPercentageTrend = reqVisualUnitData.saveChartSettings.showPercentageTrend;
                editSaveVURequest.updateChartSettings.ShowChartSummation = reqVisualUnitData.saveChartSettings.ShowChartSummation;
                editSaveVURequest.updateChartSettings.ChartSortOrder = reqVisualUnitData.saveChartSettings.ChartSortOrder;
                editSaveVURequest.updateChartSettings.ShowChartAnimation = reqVisualUnitData.saveChartSettings.ShowChartAnimation;
                editSaveVURequest.updateChartSettings.ShowChartDataLabel = reqVisualUnitData.saveChartSettings.ShowChartDataLabel;
                editSaveVURequest.updateChartSettings.ShowChartZeroValue = reqVisualUnitData.saveChartSettings.ShowChartZeroValue;
                editSaveVURequest.updateChartSettings.ShowStacked = reqVisualUnitData.saveChartSettings.ShowStacked;
            }
            editSaveVURequest.updateChartSwitch = new DTO_ChartSwitch();
            if (reqVisualUnitData.saveChartSwitch != null)
            {
                editSaveVURequest.updateChartSwitch.ApplySwitchValues = reqVisualUnitData.saveChartSwitch.ApplySwitchValues;
                editSaveVURequest.updateChartSwitch.CategoryMetaDataBinId = reqVisualUnitData.saveChartSwitch.CategoryMetaDataBinId;
                editSaveVURequest.updateChartSwitch.CategoryMetaDataId = reqVisualUnitData.saveChartSwitch.CategoryMetaDataId;
                editSaveVURequest.updateChartSwitch.SeriesMetaDataId = reqVisualUnitData.saveChartSwitch.SeriesMetaDataId;
                editSaveVURequest.updateChartSwitch.SeriesMetaDataBinId = reqVisualUnitData.saveChartSwitch.SeriesMetaDataBinId;
                editSaveVURequest.updateChartSwitch.FilterMetaDataId = reqVisualUnitData.saveChartSwitch.FilterMetaDataId;
                editSaveVURequest.updateChartSwitch.FilterMetaDataBinId = reqVisualUnitData.saveChartSwitch.FilterMetaDataBinId;
            }
            editSaveVURequest.updateTableSettings = new DTO_TableSettings();
            if (reqVisualUnitData.saveTableSettings != null)
            {
                editSaveVURequest.updateTableSettings.ApplySettings = reqVisualUnitData.saveTableSettings.ApplySettings;
                editSaveVURequest.updateTableSettings.ShowTableZeroValues = reqVisualUnitData.saveTableSettings.ShowTableZeroValues;
                editSaveVURequest.updateTableSettings.ShowTablePercentages = reqVisualUnitData.saveTableSettings.ShowTablePercentages;
                editSaveVURequest.updateTableSettings.ShowGrandTotals = reqVisualUnitData.saveTableSettings.ShowGrandTotals;
                editSaveVURequest.updateTableSettings.ShowGrandTotalCol = reqVisualUnitData.saveTableSettings.ShowGrandTotalCol;
                editSaveVURequest.updateTableSettings.ShowGrandTotalRow = reqVisualUnitData.saveTableSettings.ShowGrandTotalRow;
                editSaveVURequest.updateTableSettings.ShowNullOrEmpty = reqVisualUnitData.saveTableSettings.ShowNullOrEmpty;
                editSaveVURequest.updateTableSettings.ShowRepeatedRows = reqVisualUnitData.saveTableSettings.ShowRepeatedRows;
                editSaveVURequest.updateTableSettings.ShowSubTotals = reqVisualUnitData.saveTableSettings.ShowSubTotals;
            }

            //if radio buttons have only one column. table/chart settings should become suppress zero values.
           if(reqVisualUnitData.tempVuId != -1 && (reqVisualUnitData.dimensionCol.Count == 2 || reqVisualUnitData.dimensionRow.Count == 2) && Helper.EnumParse <Helper.VisualUnitViewerType>(reqVisualUnitData.viewerType) != Helper.VisualUnitViewerType.SingleValueMetric)
            {
                // Table zero values and null or empty values are both turned off when three
                // conditions hold: a temp unit id is given, the submitted row or column list has
                // exactly two entries, and the viewer type is not SingleValueMetric. The counts
                // include entries with id 0, because they are taken before the loops below drop
                // those entries.
                editSaveVURequest.updateTableSettings.ShowNullOrEmpty = false;
                editSaveVURequest.updateTableSettings.ShowTableZeroValues = false;
            }

            editSaveVURequest.dashboardName = reqVisualUnitData.dashboardName;

            editSaveVURequest.VisualUnit.IsEnabledAutoNavigation = reqVisualUnitData.IsEnabledAutoNavigation;
            editSaveVURequest.VisualUnit.DrillthruPageSize = reqVisualUnitData.DrillthruPageSize; 

            List<DTO_VisualUnitDetail> MeasureVUDetails = new List<DTO_VisualUnitDetail>();
            // Measure display order is renumbered from 0 in the order the measures arrive,
            // counting only measures that are kept. For example, ids [5, 0, 9] give 5 order 0 and
            // 9 order 1. Filters and dimensions below keep the displayOrder the client sent.
            int displayOrder = 0;
            foreach (VisualUnitApiDTO_ExploreMeasure measure in reqVisualUnitData.measures)
            {

                if (measure.id > 0)
                {
                    DTO_VisualUnitDetail MeasureVUDetail = new DTO_VisualUnitDetail();
                    MeasureVUDetail.MetaDataId = measure.id;
                    MeasureVUDetail.AxisType = "M";
                    MeasureVUDetail.AggregateFunction = Helper.EnumParse<Helper.HLAggregateFunction>(measure.aggregateFunction);
                    MeasureVUDetail.AggregateFunctionName = MeasureVUDetail.AggregateFunction.ToString();
                    MeasureVUDetail.DisplayOrder = displayOrder;
                    MeasureVUDetail.AxisSubType = 0;
                    if (measure.axisSubType == 1)
                    {
                        MeasureVUDetail.AxisSubType = Helper.AxisSubType.BusinessMetric;
                        MeasureVUDetail.BusinessParameterId = measure.businessParameterId;
                    }
                    else if (measure.axisSubType == 2)
                    {
                        MeasureVUDetail.AxisSubType = Helper.AxisSubType.SingleValueReport;
                        MeasureVUDetail.SingleValueReportId = measure.singleValueReportId;
                    }

                    MeasureVUDetails.Add(MeasureVUDetail);
                    displayOrder++;
                }

            }
            editSaveVURequest.VisualUnit.MeasureList = MeasureVUDetails;

            List<DTO_VisualUnitDetail> FilterVUDetails = new List<DTO_VisualUnitDetail>();

            foreach (VisualUnitApiDTO_ExploreFilterable filterable in reqVisualUnitData.filterable)
            {
                if (filterable.id > 0)
                {
                    DTO_VisualUnitDetail FilterVUDetail = new DTO_VisualUnitDetail();
                    FilterVUDetail.MetaDataId = filterable.id;
                    FilterVUDetail.AxisType = "F";
                    FilterVUDetail.DisplayOrder = filterable.displayOrder;
                    FilterVUDetail.FilterValue = filterable.filterValue;
                    // Unlike in SaveAsNewVisualUnit, filters here also carry bpId and
                    // InputFilterType.
                    FilterVUDetail.BusinessParameterId = filterable.bpId;
                    if (int.TryParse(filterable.filterValueListId.ToString(), out var _temp_internal_types_filterlookup))
                        FilterVUDetail._internal_types_filterlookup = _temp_internal_types_filterlookup;
                    else
                        FilterVUDetail._internal_types_filterlookup = 0;
                    FilterVUDetail.FilterDisplayText = filterable.filterDisplayText;
                    FilterVUDetail.InputFilterType = filterable.InputFilterType;
                    ControllerHelperUtils.ParseFilterValueAndOptions(FilterVUDetail, filterable);
                    FilterVUDetails.Add(FilterVUDetail);
                }
            }
            editSaveVURequest.VisualUnit.FilterableList = FilterVUDetails;

            List<DTO_VisualUnitDetail> XVUColDetails = new List<DTO_VisualUnitDetail>();

            foreach (VisualUnitApiDTO_ExploreDimensionRow xdr in reqVisualUnitData.dimensionRow)
            {
                if (xdr.id > 0)
                {
                    DTO_VisualUnitDetail XVUColDetail = new DTO_VisualUnitDetail();
                    XVUColDetail.MetaDataId = xdr.id;
                    XVUColDetail.AxisType = "X";
                    XVUColDetail.DisplayOrder = xdr.displayOrder;
                    XVUColDetail.MetaDataBin.Id = xdr.metaDataBinId;
                    XVUColDetails.Add(XVUColDetail);
                }

            }
            editSaveVURequest.VisualUnit.XAxisList = XVUColDetails;

            List<DTO_VisualUnitDetail> YVUColDetails = new List<DTO_VisualUnitDetail>();

            foreach (VisualUnitApiDTO_ExploreDimensionCol ydr in reqVisualUnitData.dimensionCol)
            {
                if (ydr.id > 0)
                {

                    DTO_VisualUnitDetail YVUColDetail = new DTO_VisualUnitDetail();
                    YVUColDetail.MetaDataId = ydr.id;
                    YVUColDetail.AxisType = "Y";
                    YVUColDetail.DisplayOrder = ydr.displayOrder;
                    YVUColDetail.MetaDataBin.Id = ydr.metaDataBinId;
                    YVUColDetails.Add(YVUColDetail);
                }

            }
            editSaveVURequest.VisualUnit.YAxisList = YVUColDetails;

            editSaveVURequest.callerType = reqVisualUnitData.callerType;
            // This is the last assignment of the viewer type before the business call, so this
            // parse of the request value is the viewer type the business layer receives.
            editSaveVURequest.VisualUnit.ViewerType = Helper.EnumParse<Helper.VisualUnitViewerType>(reqVisualUnitData.viewerType);
            Response_EditSaveVisualUnit serviceResponse = VisualUnitBL.EditSaveVisualUnit(editSaveVURequest, loggedInUser, false);
            
            // Everything below, including the drill-thru and temp-unit steps, runs only when the
            // save reports Success. Otherwise only IsEnabledAutoNavigation is set on the response.
            if (serviceResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                // This detail object only carries the DetailId found in the loop below.
                DTO_VisualUnitDetail visualUnitsList = new DTO_VisualUnitDetail();
                DTO_VisualUnit visualUnitValue = VisualUnitBL.GetVisualUnit(VUId, loggedInUser, "displaytime", false, false);
                DTO_UserVisualUnit userVisualUnit = UserVisualUnitBL.GetUserVisualUnit(VUId, loggedInUser);
                // Looks for the DetailId of the measure whose metadata id equals
                // DrillthruSetMetadatId. If several measures match, the last one wins; if none
                // does, DetailId keeps its default.
                foreach (var item in visualUnitValue.MeasureList)
                {
                    if (reqVisualUnitData.DrillthruSetMetadatId == item.MetaDataId)
                    {
                        visualUnitsList.DetailId = item.DetailId;
                    }
                }
                if (reqVisualUnitData.vuDeId != -1)
                {
                    // Applies the drill-thru set that was read from preview before the save to the
                    // measure detail found above.
                    VisualUnitDrillThruBL.setDrillThrusetformeasures(visualUnitsList.DetailId, VUDe.DrillThruSetId);
                }
                // The temporary unit is deleted only when four conditions hold: tempVuId is
                // positive, it differs from the edited id, the unit still exists, and the caller
                // created it. For example, a tempVuId of 0, or one equal to id, skips the delete.
                if(reqVisualUnitData.tempVuId >0 && reqVisualUnitData.id !=  reqVisualUnitData.tempVuId)
                {
                    DTO_VisualUnit tempVisualUnit = VisualUnitBL.GetVisualUnit(reqVisualUnitData.tempVuId);
                    if (tempVisualUnit != null && tempVisualUnit.UserId == loggedInUser.Id)
                    {
                        VisualUnitDAL.DeleteVisualUnitList(new List<int>() { reqVisualUnitData.tempVuId });
                    }
                }

                //maintaining the viewer type changed, for rebuild UI instead of refreshing.
                if(visualUnitValue.ViewerType == Helper.VisualUnitViewerType.SingleValueMetric 
                    && (editSaveVURequest.VisualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueMetric 
                    || editSaveVURequest.VisualUnit.ViewerType == Helper.VisualUnitViewerType.SingleValueReport
                    || editSaveVURequest.VisualUnit.ViewerType == Helper.VisualUnitViewerType.OnlyChart))
                {
                    // This switch happens only when the stored type is SingleValueMetric and the
                    // requested type is SingleValueMetric, SingleValueReport or OnlyChart. In that
                    // case the returned viewer type is the requested one rather than the stored
                    // one.
                    visualUnitValue.ViewerType = editSaveVURequest.VisualUnit.ViewerType;
                }
                
                
                if (visualUnitValue != null)
                {
                    response.vuDetails.VisualUnitId = VUId;
                    // TempVisualUnitId is taken from the reloaded unit's VisualUnitId, not from
                    // the request's tempVuId.
                    response.vuDetails.TempVisualUnitId = visualUnitValue.VisualUnitId;
                    response.vuDetails.PageSize = visualUnitValue.PageSize;
                    response.vuDetails.PageNumber = visualUnitValue.PageNumber;
                    response.vuDetails.SortColumn = visualUnitValue.SortColumn;
                    response.vuDetails.SortOrder = visualUnitValue.SortOrder;
                    response.vuDetails.ViewerTypeChanged = visualUnitValue.ViewerTypeChanged;
                    response.vuDetails.ForceRefresh = visualUnitValue.ForceRefresh;
                    
                    response.vuDetails.IsEnabledAutoNavigation = visualUnitValue.IsEnabledAutoNavigation; 
                    
                    response.vuDetails.Name = visualUnitValue.Name;
                    response.vuDetails.Description = visualUnitValue.Description;
                    response.vuDetails.ViewerType = visualUnitValue.ViewerType;
                    response.vuDetails.AvailableViewerTypes = visualUnitValue.AvailableViewerTypes;
                    response.vuDetails.ChartVariationType = visualUnitValue.ChartVariationType;
                    response.vuDetails.Preview = visualUnitValue.Preview;
                    response.vuDetails.RefreshInterval = visualUnitValue.RefreshInterval;
                    response.vuDetails.PrivacyLock = visualUnitValue.PrivacyLock;
                    response.vuDetails.UserId = visualUnitValue.UserId;
                    response.vuDetails.UpdatedByUserId = visualUnitValue.UpdatedByUserId;
                    response.vuDetails.CreatedOn = visualUnitValue.CreatedOn;
                    response.vuDetails.LastUpdatedOn = visualUnitValue.LastUpdatedOn;
                    response.vuDetails.AppGUID = visualUnitValue.AppGUID;
                    response.vuDetails.Deleted = visualUnitValue.Deleted;
                    response.vuDetails.Available = visualUnitValue.Available;
                    response.vuDetails.ChartFilter = visualUnitValue.ChartFilter;
                    // The caller's own chart and table settings take precedence. The unit's stored
                    // settings are used only when the caller has no user-level record.
                    if (userVisualUnit != null)
                    {
                        response.vuDetails.ChartSettings = userVisualUnit.ChartSettings;
                        response.vuDetails.ChartSwitch = userVisualUnit.ChartSwitch;
                        response.vuDetails.TableSettings = userVisualUnit.TableSettings;
                    }
                    else
                    {
                        response.vuDetails.ChartSettings = visualUnitValue.ChartSettings;
                        response.vuDetails.ChartSwitch = visualUnitValue.ChartSwitch;
                        response.vuDetails.TableSettings = visualUnitValue.TableSettings;
                    }
                    response.vuDetails.MeasureList = visualUnitValue.MeasureList;
                    response.vuDetails.FilterableList = visualUnitValue.FilterableList;
                    response.vuDetails.DrillthruPageSize = visualUnitValue.DrillthruPageSize; 
                    response.vuDetails.XAxisList = visualUnitValue.XAxisList;
                    response.vuDetails.YAxisList = visualUnitValue.YAxisList;

                    response.tooltipContent = ControllerHelperUtils.BuildVisualUnitTooltipHelp(visualUnitValue, loggedInUser);
                }


            }

            // This value is echoed from the request on every path, including a failed save.
            response.IsEnabledAutoNavigation = reqVisualUnitData.IsEnabledAutoNavigation;
            
            return response;
        }

        /// <summary>
        /// Returns the full stored parameters of a unit for the caller. When dashboardId is not -1,
        /// it also returns the dashboard's name, privacy, creator and save permissions. An unknown
        /// unit yields a response with default values rather than an error.
        /// </summary>
        [Route("GetVisualUnitParameters")]
        [HttpGet]
        [RequiresAuthentication]
        public VisualUnitApiDTO_VisualUnitParameters GetVisualUnitParameters(int dashboardId, int visualUnitId)
        {
            VisualUnitApiDTO_VisualUnitParameters response = new VisualUnitApiDTO_VisualUnitParameters();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            var visualUnit = VisualUnitBL.GetVisualUnit(visualUnitId, loggedInUser, "displaytime", false, false);
            if (visualUnit != null)
            {
                response.vuParams.VisualUnitId = visualUnit.VisualUnitId;
                response.vuParams.TempVisualUnitId = visualUnit.TempVisualUnitId;
                response.vuParams.PageSize = visualUnit.PageSize;
                response.vuParams.PageNumber = visualUnit.PageNumber;
                response.vuParams.SortColumn = visualUnit.SortColumn;
                response.vuParams.SortOrder = visualUnit.SortOrder;
                response.vuParams.ViewerTypeChanged = visualUnit.ViewerTypeChanged;
                response.vuParams.ForceRefresh = visualUnit.ForceRefresh;
                response.vuParams.Name = visualUnit.Name;
                response.vuParams.Description = visualUnit.Description;
                response.vuParams.ViewerType = visualUnit.ViewerType;
                response.vuParams.AvailableViewerTypes = visualUnit.AvailableViewerTypes;
                response.vuParams.ChartVariationType = visualUnit.ChartVariationType;
                response.vuParams.Preview = visualUnit.Preview;
                response.vuParams.RefreshInterval = visualUnit.RefreshInterval;
                response.vuParams.PrivacyLock = visualUnit.PrivacyLock;
                response.vuParams.UserId = visualUnit.UserId;
                response.vuParams.UpdatedByUserId = visualUnit.UpdatedByUserId;
                response.vuParams.CreatedOn = visualUnit.CreatedOn;
                response.vuParams.LastUpdatedOn = visualUnit.LastUpdatedOn;
                response.vuParams.AppGUID = visualUnit.AppGUID;
                response.vuParams.Deleted = visualUnit.Deleted;
                response.vuParams.Available = visualUnit.Available;
                response.vuParams.ChartFilter = visualUnit.ChartFilter;
                response.vuParams.ChartSettings = visualUnit.ChartSettings;
                response.vuParams.ChartSwitch = visualUnit.ChartSwitch;
                response.vuParams.TableSettings = visualUnit.TableSettings;
                response.vuParams.MeasureList = visualUnit.MeasureList;
                response.vuParams.FilterableList = visualUnit.FilterableList;
                response.vuParams.__ANDORFilterableList = visualUnit.__ANDORFilterableList;
                response.vuParams.XAxisList = visualUnit.XAxisList;
                response.vuParams.YAxisList = visualUnit.YAxisList;
                response.vuParams.AllowDrillThru = visualUnit.AllowDrillThru;
                response.vuParams.CustomSQL = visualUnit.CustomSQL;
                response.vuParams.CustomDTSQL = visualUnit.CustomDTSQL;
                response.vuParams.AddedToFavourite = visualUnit.AddedToFavourite;
                response.vuParams.IncludeInEmail = visualUnit.IncludeInEmail;
                response.vuParams.callerType = visualUnit.callerType;

                response.vuParams.IsEnabledAutoNavigation = visualUnit.IsEnabledAutoNavigation; 
                            
                response.vuParams.DrillthruPageSize = visualUnit.DrillthruPageSize;

                // The permissions are numeric flags. saveAsAllowed is 1 when the dashboard's
                // PrivacyLock is below Secured. saveAllowed also requires the unit's PrivacyLock
                // to be Open; for example, a dashboard below Secured with a unit that is not Open
                // gives saveAsAllowed 1 and saveAllowed 0.
                if (dashboardId != -1)
                {
                    var userDashboard = UserDashBoardBL.GetUserDashBoard(dashboardId, loggedInUser);

                    response.dashboardId = dashboardId;
                    response.dashboardName = userDashboard.db.Name;
                    response.dbPrivacyLock = userDashboard.db.PrivacyLock;
                    // A creator id of 0 or below gives an empty ApiDTO_MinimalUser instead of a
                    // user lookup.
                    response.CreatedBy = userDashboard.db.CreatedByUserId > 0 ? new ApiDTO_MinimalUser(UserBL.GetUserById(userDashboard.db.CreatedByUserId)) : new ApiDTO_MinimalUser();
                    response.saveAsAllowed = userDashboard.db.PrivacyLock < Helper.PrivacyLock.Secured ? 1 : 0;
                    response.saveAllowed = userDashboard.db.PrivacyLock < Helper.PrivacyLock.Secured ? (response.vuParams.PrivacyLock == Helper.PrivacyLock.Open) ? 1 : 0 : 0;
                }

                // A non-empty AppGUID overrides the dashboard-based result and sets both
                // saveAllowed and forceVUSave to 0. This also applies when dashboardId is -1.
                if (!string.IsNullOrEmpty(visualUnit.AppGUID))
                {
                    response.saveAllowed = 0;
                    response.forceVUSave = 0;
                }
            }

            return response;
        }

        /// <summary>
        /// Returns one response item per measure set visible to the caller, each holding a single
        /// VisualUnitApiDTO_MeasureSet with only the Id copied. A null list from the business layer
        /// throws, while an empty list returns an empty response.
        /// </summary>
        [Route("GetMeasureSetsForVUEdit")]
        [HttpGet]
        [RequiresAuthentication]
        public List<VisualUnitApiDTO_MeasureSetResponse> GetMeasureSetsForVUEdit()
        {

            List<VisualUnitApiDTO_MeasureSetResponse> response = new List<VisualUnitApiDTO_MeasureSetResponse>();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            List<DTO_MeasureSet> visualUnits = MetaDataBL.GetMeasureSets(loggedInUser);
            if (visualUnits != null)
            {
                foreach (DTO_MeasureSet value in visualUnits)
                {
                    VisualUnitApiDTO_MeasureSetResponse measureSetResponse = new VisualUnitApiDTO_MeasureSetResponse();

                    measureSetResponse.MeasureSetList.Add(new VisualUnitApiDTO_MeasureSet { Id = value.Id });
                    response.Add(measureSetResponse);
                }
                return response;
            }

            throw new FoundationsException("VISUAL UNIT MEASURES/FILTERS NOT FOUND", VisualUnitBL.Validation_err_message_hints["VISUAL UNIT MEASURES/FILTERS NOT FOUND"], false);
        }

        [Route("Preview")]
        [HttpOptions]
        public IActionResult ExploreVisualUnitOptions()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
            return new EmptyResult();
        }


        /// <summary>
        /// Builds a preview unit (Preview "Y") from the client's explore choices and asks the
        /// business layer to store it as a temporary unit. The response carries the temporary id
        /// and viewer type only on success, and the business messages in every case.
        /// </summary>
        [Route("Preview")]
        [RequiresAuthorizationFor(new[] { Helper.HLOperation.CreateVisualUnit, Helper.HLOperation.SingleValueReport }, true)]
        [HttpPost]
        [RequiresAuthentication]
        public VisualUnitApiDTO_Preview ExploreVisualUnit([FromBody] VisualUnitApiDTO_Preview clientPreViewDtoRequest)
        {
            VisualUnitApiDTO_Preview response = new VisualUnitApiDTO_Preview();
            DTO_User loggedInUser = ControllerHelperUtils.getUserFromRequest(Request);
            var VUId = clientPreViewDtoRequest.VisualUnitId;
            Request_ExploreVisualUnit exploreRequest = new Request_ExploreVisualUnit();

            List<DDTO_DrillThruSet> drillThruSetsList = clientPreViewDtoRequest.measures.Select(x => VisualUnitDrillThruBL.GetDrillThruSet(-1, x.id)).Where(y => y != null).ToList();
            bool singleValue = drillThruSetsList.Select(x => x.Id).Distinct().Count() == 1 ? false : true;

            exploreRequest.VisualUnitId = VUId;

            exploreRequest.VisualUnit.ChartSwitch = clientPreViewDtoRequest.ChartSwitch;
            exploreRequest.VisualUnit.ChartSettings = clientPreViewDtoRequest.ChartSettings;
            exploreRequest.VisualUnit.TableSettings = clientPreViewDtoRequest.TableSettings;
            exploreRequest.exploreReuseId = clientPreViewDtoRequest.exploreTempVUId;

            exploreRequest.VisualUnit.VisualUnitId = VUId;
            // The preview name is "Report (", then the first 13 characters of a new GUID in its
            // default dashed form (8 hex digits, a dash and 4 more), then ")".
            exploreRequest.VisualUnit.Name = string.Format("{0} ({1})", "Report", Guid.NewGuid().ToString().Substring(0, 13));
            exploreRequest.VisualUnit.Description = string.Format("Explore {0} parameters", "report");
            exploreRequest.VisualUnit.ViewerType = singleValue ? Helper.VisualUnitViewerType.SingleValueMetric : clientPreViewDtoRequest.ViewerType;
            exploreRequest.VisualUnit.Preview = "Y";
            exploreRequest.VisualUnit.AllowDrillThru = clientPreViewDtoRequest.IsDrillThru;
            exploreRequest.VisualUnit.RefreshInterval = 0;
            // The action refuses only when the caller has neither CreateVisualUnit nor
            // SingleValueReport, the two operations named in the attribute. The check runs after
            // the request object is partly filled but before any detail list is built.
            if (!loggedInUser.IsFeatureAllowed(Helper.HLOperation.CreateVisualUnit) && !loggedInUser.IsFeatureAllowed(Helper.HLOperation.SingleValueReport))
            {
                throw new FoundationsException("Access Denied", "Kindly contact Foundations Admin.", false);
            }
            // The unit's existing details are loaded for two uses: as the starting lists in
            // refineMode, and as the source of drill-thru set ids when exploreTempVUId is -1.
            List<DTO_VisualUnitDetail> visualUnitsList = VisualUnitBL.GetVisualUnitDetail(clientPreViewDtoRequest.VisualUnitId);


            List<DTO_VisualUnitDetail> MeasureVUDetails = new List<DTO_VisualUnitDetail>();
            // In refineMode, each list starts with the unit's existing details of that axis type
            // and the client's entries are appended after them. Outside refineMode, only the
            // client's entries are used.
            if (clientPreViewDtoRequest.refineMode)
            {
                MeasureVUDetails = visualUnitsList.FindAll(x => x.AxisType == "M");
            }

            foreach (VisualUnitApiDTO_ExploreMeasure measure in clientPreViewDtoRequest.measures)
            {
                if (measure.id > 0)
                {
                    DTO_VisualUnitDetail MeasureVUDetail = new DTO_VisualUnitDetail();
                    MeasureVUDetail.MetaDataId = measure.id;
                    MeasureVUDetail.AxisType = "M";
                    MeasureVUDetail.AggregateFunction = Helper.EnumParse<Helper.HLAggregateFunction>(measure.aggregateFunction);
                    MeasureVUDetail.AggregateFunctionName = MeasureVUDetail.AggregateFunction.ToString();
                    MeasureVUDetail.DisplayOrder = measure.displayOrder;
                    // Here axisSubType is parsed with Helper.EnumParse, and both the business
                    // parameter id and the single-value report id are copied as sent. The save
                    // paths instead map the values 1 and 2 and copy only the matching id.
                    MeasureVUDetail.AxisSubType = Helper.EnumParse<Helper.AxisSubType>(measure.axisSubType);
                    MeasureVUDetail.BusinessParameterId = measure.businessParameterId;
                    MeasureVUDetail.SingleValueReportId = measure.singleValueReportId;
                    MeasureVUDetail.MeasureSet = new DTO_MeasureSet(measure.measureSetId);
                    // Drill-thru set ids are copied only when exploreTempVUId is -1. The
                    // aggregate-name comparison ignores case, so "Sum" matches "SUM".
                    if (clientPreViewDtoRequest.exploreTempVUId == -1)
                    {
                        var mea = visualUnitsList == null ? null : visualUnitsList.Where(x => (x.MetaDataId == measure.id && (x.AggregateFunctionName.ToLower() == measure.aggregateFunction.ToLower()))).FirstOrDefault();
                        
                        if (mea != null)
                        {
                            MeasureVUDetail.DrillThruSetId = mea.DrillThruSetId;
                        };
                    }

                    MeasureVUDetails.Add(MeasureVUDetail);

                }

            }
            exploreRequest.VisualUnit.MeasureList = MeasureVUDetails;

            List<DTO_VisualUnitDetail> FilterVUDetails = new List<DTO_VisualUnitDetail>();
            if (clientPreViewDtoRequest.refineMode)
            {
                FilterVUDetails = visualUnitsList.FindAll(x => x.AxisType == "F");
            }

            foreach (VisualUnitApiDTO_ExploreFilterable filterable in clientPreViewDtoRequest.filterable)
            {
                if (filterable.id > 0)
                {
                    DTO_VisualUnitDetail FilterVUDetail = new DTO_VisualUnitDetail();
                    FilterVUDetail.MetaDataId = filterable.id;
                    FilterVUDetail.AxisType = "F";
                    FilterVUDetail.DisplayOrder = filterable.displayOrder;
                    FilterVUDetail.FilterValue = filterable.filterValue;
                    FilterVUDetail.InputFilterType = filterable.InputFilterType;
                    if (int.TryParse(filterable.filterValueListId.ToString(), out var _temp_internal_types_filterlookup))
                        FilterVUDetail._internal_types_filterlookup = _temp_internal_types_filterlookup;
                    else
                        FilterVUDetail._internal_types_filterlookup = 0;
                    FilterVUDetail.FilterDisplayText = filterable.filterDisplayText;
                    ControllerHelperUtils.ParseFilterValueAndOptions(FilterVUDetail, filterable);
                    FilterVUDetails.Add(FilterVUDetail);

                }

            }
            exploreRequest.VisualUnit.FilterableList = FilterVUDetails;

            List<DTO_VisualUnitDetail> XVUColDetails = new List<DTO_VisualUnitDetail>();
            if (clientPreViewDtoRequest.refineMode)
            {
                XVUColDetails = visualUnitsList.FindAll(x => x.AxisType == "X");
            }

            foreach (VisualUnitApiDTO_ExploreDimensionRow xdr in clientPreViewDtoRequest.dimensionRow)
            {
                if (xdr.id > 0)
                {
                    DTO_VisualUnitDetail XVUColDetail = new DTO_VisualUnitDetail();
                    XVUColDetail.MetaDataId = xdr.id;
                    XVUColDetail.AxisType = "X";
                    XVUColDetail.DisplayOrder = xdr.displayOrder;
                    XVUColDetail.MetaDataBin.Id = xdr.metaDataBinId;
                    XVUColDetails.Add(XVUColDetail);
                }

            }
            exploreRequest.VisualUnit.XAxisList = XVUColDetails;

            List<DTO_VisualUnitDetail> YVUColDetails = new List<DTO_VisualUnitDetail>();
            if (clientPreViewDtoRequest.refineMode)
            {
                YVUColDetails = visualUnitsList.FindAll(x => x.AxisType == "Y");
            }

            foreach (VisualUnitApiDTO_ExploreDimensionCol ydr in clientPreViewDtoRequest.dimensionCol)
            {
                if (ydr.id > 0)
                {

                    DTO_VisualUnitDetail YVUColDetail = new DTO_VisualUnitDetail();
                    YVUColDetail.MetaDataId = ydr.id;
                    YVUColDetail.AxisType = "Y";
                    YVUColDetail.DisplayOrder = ydr.displayOrder;
                    YVUColDetail.MetaDataBin.Id = ydr.metaDataBinId;
                    YVUColDetails.Add(YVUColDetail);
                }

            }
            exploreRequest.VisualUnit.YAxisList = YVUColDetails;

            var visualUnitRes = VisualUnitBL.ExploreVisualUnit(exploreRequest, loggedInUser);




            // The temporary id and viewer type are filled only on Success. The messages are copied
            // whatever the outcome.
            if (visualUnitRes.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                response.TempVisualUnitId = visualUnitRes.TempVisualUnitId;
                response.ViewerType = visualUnitRes.ViewerType;
            }
            response.MessageResults = visualUnitRes.MessageResults;

            return response;
        }

        /// <summary>
        /// Converts posted SVG chart markup into a downloadable file of the requested type and
        /// returns it as an attachment. The type, svg and filename values are read from the POST
        /// fields.
        /// </summary>
        [Route("SaveChartAsImage")]
        [HttpPost]
        [RequiresAuthentication]
        public IActionResult SnapshotImage()
        {
            string t = ControllerHelperUtils.GetRequestFieldValue("type", Helper.RequestMethodType.POST, Request.HttpContext);
            string svgData = ControllerHelperUtils.GetRequestFieldValue("svg", Helper.RequestMethodType.POST, Request.HttpContext);
            string filename = ControllerHelperUtils.GetRequestFieldValue("filename", Helper.RequestMethodType.POST, Request.HttpContext);

            string type = string.Empty;


            // Maps the posted MIME type to a file extension. An unrecognized type leaves the
            // extension empty, so the file name ends in a bare dot and Helper.ConvertSVG receives
            // an empty type.
            switch (t) 
            {
                case "image/png":
                    type = "png";
                    break;

                case "image/jpeg":
                    type = "jpg";
                    break;

                case "application/pdf":
                    type = "pdf";
                    break;

                case "image/svg+xml":
                    type = "svg";
                    break;

                default:
                    break;
            }

          

            // The file name is built from filename, an underscore, the current DateTime.Now.Ticks
            // value and the extension. For example, "sales" with image/png becomes
            // "sales_<ticks>.png". Two exports made at different moments therefore get different
            // names.
            string fileDownloadName = string.Format("{0}_{1}.{2}", filename, DateTime.Now.Ticks.ToString(), type);
            
            // The Content-Disposition header is set to attachment before the body is produced.
            // SetHttpFileName writes the name into the header's filename parameters.
            var disposition = new ContentDispositionHeaderValue("attachment");
            disposition.SetHttpFileName(fileDownloadName);
            Response.Headers[HeaderNames.ContentDisposition] = disposition.ToString();

            MemoryStream memoryStream = Helper.ConvertSVG(svgData, type);

            // The content type is derived from the built file name, so it follows the extension
            // chosen above. MemoryStream.ToArray copies the whole stream whatever its position.
            return File(memoryStream.ToArray(), Helper.GetMimeMapping(fileDownloadName));
        }

        /// <summary>
        /// Lists the single-value metric units visible to the caller as summary entries, leaving
        /// out the unit whose id is sent in Value.
        /// </summary>
        [Route("GetSingleValueReportsForVU")]
        [HttpPost]
        [RequiresAuthentication]
        public APIDTO_SingleValueReportsForVU GetSingleValueReportsForVU([FromForm]ApiDTO_Basictypes<int> RequestVU)
        {
            APIDTO_SingleValueReportsForVU response = new APIDTO_SingleValueReportsForVU();
            var LoggedInUser = ControllerHelper.GetLoggedInUser(Request);

            // The SingleValueReports app setting, read with "yes" as its default, must be true;
            // otherwise an empty response is returned. The result is cast to bool, so a value that
            // is not a bool throws.
            var singleValueSetting = AppSettingBL.GetAppSettingValue("SingleValueReports", "yes", false);
            if (!(bool)singleValueSetting)
            {
                return response;
            }

            Request_GetVisualUnitsList request_GetVisualUnitsList = new Request_GetVisualUnitsList();
            request_GetVisualUnitsList.signedInUserId = LoggedInUser.Id;
            request_GetVisualUnitsList.signedInUserType = LoggedInUser.UserTypeNum;
            IEnumerable<DTO_BriefVisualUnitInfo> visualUnits_SingleValueReports = VisualUnitBL.GetVisualUnitsList(request_GetVisualUnitsList, LoggedInUser, Helper.VisualUnitViewerType.SingleValueMetric);
            if (visualUnits_SingleValueReports != null)
            {
                foreach (var x in visualUnits_SingleValueReports)
                {
                    // The requested unit itself is skipped; for example, Value = 42 leaves unit 42
                    // out of the list.
                    if (x.id != RequestVU.Value)
                    {
                        DTO_BriefVisualUnitInfo briefVisualUnitInfo = new DTO_BriefVisualUnitInfo();
                        briefVisualUnitInfo.isSummary = true;
                        briefVisualUnitInfo.id = x.id;
                        briefVisualUnitInfo.name = x.name;
                        briefVisualUnitInfo.description = x.description;
                        briefVisualUnitInfo.userId = x.userId;
                        // The creator name is the first and last name joined by a space, or "-
                        // unknown -" when the lookup returns null. One user lookup is made for
                        // each listed unit.
                        DTO_User user_dto = UserBL.GetUserShallowById(briefVisualUnitInfo.userId);
                        if (user_dto != null)
                        {
                            briefVisualUnitInfo.createdBy = user_dto.FirstName + " " + user_dto.LastName;
                        }
                        else
                        {
                            briefVisualUnitInfo.createdBy = "- unknown -";
                        }

                        briefVisualUnitInfo.privacyLock = x.privacyLock;
                        briefVisualUnitInfo.updatedByUserId = x.updatedByUserId;
                        briefVisualUnitInfo.createdOn = x.createdOn;
                        briefVisualUnitInfo.lastUpdatedOn = x.lastUpdatedOn;

                        response.SingleValueReportList.Add(briefVisualUnitInfo);
                    }
                }
            }
            else
            {
                // A null list throws, while an empty list returns an empty response.
                throw new FoundationsException("VISUAL UNIT MEASURES/FILTERS NOT FOUND", VisualUnitBL.Validation_err_message_hints["VISUAL UNIT MEASURES/FILTERS NOT FOUND"], false);
            }
            return response;
        }


        /// <summary>
        /// Returns the caller's user-level record for a unit, wrapped in a one-element list in
        /// HLResponse.data. When no record exists, data is left unset and no error is raised.
        /// </summary>
        [Route("GetOneUserVisualUnitInfo")]
        [HttpPost]
        [RequiresAuthentication]
        public HLResponse GetOneUserVisualUnitInfo([FromForm] UserVisualUnitApiDTO_Info clientDtoRequest)
        {
            HLResponse response = new HLResponse();
            var loggedInUser = ControllerHelper.GetLoggedInUser(Request);

            var userVisualUnitInfo = UserVisualUnitBL.GetUserVisualUnit(clientDtoRequest.visualunitId, loggedInUser);
            if (userVisualUnitInfo != null)
            {
                List<DTO_UserVisualUnit> userVisualUnitInfoList = new List<DTO_UserVisualUnit>();
                userVisualUnitInfoList.Add(userVisualUnitInfo);
                response.data = userVisualUnitInfoList;
            }
            return response;

        }



        /// <summary>
        /// Fetches a patient's timeline for a time window and returns the resulting DataSet in
        /// HLResponse.data.
        /// </summary>
        [HttpPost]
        [Route("PatientTimeline")]
        [RequiresAuthentication]
        public HLResponse ShowPatientTimeline([FromForm] VisualUnitApiDTO_PatientTimeline clientDtoRequest)
        {
            HLResponse response = new HLResponse();
            var loggedInUser = ControllerHelper.GetLoggedInUser(Request);

            Request_PatientTimeline timelineDTO = new Request_PatientTimeline();
            // Both keys arrive as client values and are converted by Helper.ConvertToInt32 before
            // the request is built. The start and end times are passed through as sent.
            timelineDTO.PatientKey = Helper.ConvertToInt32(clientDtoRequest.patientKey);
            timelineDTO.ContextKey = Helper.ConvertToInt32(clientDtoRequest.contextKey);
            timelineDTO.startTime = clientDtoRequest.startTime;
            timelineDTO.endTime = clientDtoRequest.endTime;

            Response_PatientTimeline responseDTO = PatientBL.PatientTimeline(timelineDTO, loggedInUser);
            // data is set only when the call succeeds and the DataSet has at least one table.
            // Otherwise the response is returned with data unset and no error.
            if (responseDTO.Status.OperationStatus == MessageStatus.StatusType.Success)
            {
                DataSet ds = responseDTO.TimelineData;
                if (ds.Tables.Count > 0)
                {
                    response.data = ds;
                }
            }
            return response;
        }

    }
}
