/*
 * Runs a visual unit as a data table and packages the outcome for the client. The entry method
 * picks which unit id and viewer type to use, and turns any drill-down data point into extra
 * filters and replacement bins through the two helper methods. It then runs the unit under
 * read-uncommitted transaction options and builds paged table HTML, action sections, chart types
 * and a snapshot count into one response object. A failed run is turned into an exception, so it
 * and any other error reach the catch block. That block picks a user message from keys in the
 * exception's Data, rebuilds the action sections in error mode, and logs the unit's configuration
 * before the elapsed time is stored.
 */
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Newtonsoft.Json;
using ReverseMarkdown;
using System;
using System.Collections.Generic;
using System.Data;  
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Transactions;
using System.Web;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        private const string totalDisplayString = "Aggregate";
        /// <summary>
        /// Key looked up in a caught exception's Data; when it is present, its value becomes the
        /// display message and the actions section is rebuilt with one extra trailing flag.
        /// </summary>
        const string columnLimit = "columnLimit";     

        /// <summary>
        /// Builds one filter per drill-down dimension point of the clicked cell. Filters from
        /// earlier drill steps are passed along with each point, and points for which no filter can
        /// be made are dropped. With no dimension points the result is an empty list.
        /// </summary>
        public static List<DataTransferObjects.DTO_VisualUnitDetail> getDrillDownFilters(
            DataTransferObjects.DTO_VisualUnit dTO_VisualUnit,
            DataTransferObjects.DrillThruDP drilldownDP)
        {
            List<DataTransferObjects.DTO_VisualUnitDetail> filters = new List<DataTransferObjects.DTO_VisualUnitDetail>();


            foreach (DataTransferObjects.DTO_DrillThruDimDP drillThruValue in drilldownDP.dimDPs)
            {
                DataTransferObjects.DTO_VisualUnitDrillThruValue drillThruFilter = new DataTransferObjects.DTO_VisualUnitDrillThruValue();
                drillThruFilter.FilterValue = drillThruValue.val;
                drillThruFilter.MetaDataBinId = drillThruValue.mdBId;
                drillThruFilter.MetaDataId = drillThruValue.mdId;

                // A null result means no filter applies for this point, so the returned list can
                // be shorter than dimDPs.
                DataTransferObjects.DTO_VisualUnitDetail newFilter = VisualUnitBL.CreateFilterFromDrillThru(drillThruFilter, dTO_VisualUnit, drilldownDP.pastDrillThruVUD);
                if (newFilter != null)
                {
                    filters.Add(newFilter);
                }

            }
            return filters;
        }

        /// <summary>
        /// Maps each drilled bin to the bin to show one level further down, keyed by the matched
        /// detail's MetaDataId and the original bin id. For example, a point with mdBId 5, a
        /// binHierarchy entry 5 to 9, and an axis detail whose bin id is 5 and MetaDataId is 42
        /// gives key (42, 5) with the bin fetched for (9, 42). Points with no binHierarchy entry or
        /// no matching detail add nothing.
        /// </summary>
        public static Dictionary<(int visualUnitDetailId, int originalBinId), DTO_MetaDataBin> getDrilldownReplacementBins(DTO_VisualUnit dTO_VisualUnit, DataTransferObjects.DrillThruDP drilldownDP)
        {

            Dictionary<(int, int), DTO_MetaDataBin> binReplacements = new Dictionary<(int, int), DTO_MetaDataBin>();


            // 1. Combine XAxisList and YAxisList and (pastDrillThruVUD if available)
            List<DTO_VisualUnitDetail> combinedList = dTO_VisualUnit.XAxisList
                .Concat(dTO_VisualUnit.YAxisList)
                .Concat(drilldownDP.pastDrillThruVUD ?? new List<DTO_VisualUnitDetail>())
                .ToList();



            // 2. Iterate over drilldownDP.dimDPs
            foreach (var drillThruValue in drilldownDP.dimDPs)
            {
                // 3. Find the corresponding DTO_VisualUnitDetail
                if (binHierarchy.TryGetValue(drillThruValue.mdBId, out int drilldownBin))
                {
                    // Find returns the first match, so an X axis detail wins over a Y axis detail,
                    // and both win over one from a past drill step that has the same bin id.
                    DTO_VisualUnitDetail matchedDetail = combinedList.Find(x => x.MetaDataBin.Id == drillThruValue.mdBId);

                    if (matchedDetail != null)
                    {
        
                        // The indexer assignment lets a later point with the same key overwrite an
                        // earlier one instead of throwing.
                        binReplacements[(matchedDetail.MetaDataId, drillThruValue.mdBId)] =
                            Foundations.CommonPlatform.DataLayer.MetaDataDAL.GetMetaDataBin(drilldownBin, matchedDetail.MetaDataId);
                    }
                }
            }


            return binReplacements;
            
        }


      

        /// <summary>
        /// Runs the requested visual unit and fills a table response with the data HTML, paging,
        /// chart options, action sections and drill-down state. Any exception, including the one
        /// raised for a failed run, is handled inside, so the caller always gets a response object
        /// back, with displayMessage set in the error cases this method recognizes.
        /// </summary>
        public static BusinessLayer.Utils.FoundationsResponse.ClientDtoResponse _RunVisualUnitTableWithId(
             BusinessLayer.Utils.FoundationsRequest.RunVisualUnitWithId clientDtoRequest, DataTransferObjects.DTO_User userContext = null, bool IsExport = false,
            Dictionary<(int, int), DTO_MetaDataBin> replacementBins = null)
        {
            // Times the whole call, error handling included; the elapsed time is written to the
            // status just before returning.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            BusinessLayer.Utils.FoundationsResponse.RunVisualUnitWithId runVisualUnitTableWithId = new BusinessLayer.Utils.FoundationsResponse.RunVisualUnitWithId();
            int origVisualUnitId = clientDtoRequest.visualUnitId;
            int tempVisualUnitId = clientDtoRequest.tempVisualUnitId;
            VisualUnitViewerType selectedViewerType = VisualUnitViewerType.DATA_TABLE;
            // Only viewer types 11 and 13 are taken from the request at this point. For example, a
            // request for 5 still runs as DATA_TABLE, while 13 is cast and used as sent.
            if (clientDtoRequest.viewerType == 11 || clientDtoRequest.viewerType == 13)
            {
                selectedViewerType = (VisualUnitViewerType)clientDtoRequest.viewerType;
            }
            List<string> visualUnitDataUIErrors = new List<string>();
            DTO_VisualUnit visualUnit = null;
            ChartVariationType chartVariationType = new ChartVariationType();
            List<VisualUnitViewerType> availableChartTypes = new List<VisualUnitViewerType>();
            string includeInEmail = "N";
            int dataSetRowCount = 0;
            int tileTotalTypeId = -1;
            int snapshotCount = 0;
            DataTransferObjects.DTO_BuildVisualUnitDataOutput vuDataResponse = new DataTransferObjects.DTO_BuildVisualUnitDataOutput();
            DataTransferObjects.DTO_User currentUser = null;
            DataTransferObjects.DTO_DashBoard currentDashboard = null;
            try
            {
                currentUser = userContext;
                // A dashBoardId of -1 means no dashboard, so currentDashboard stays null and later
                // calls get an empty dashboard object in its place.
                if (clientDtoRequest.dashBoardId != -1)
                {
                    currentDashboard = DashBoardBL.GetDashBoard(clientDtoRequest.dashBoardId, "");
                }
                DataTransferObjects.Request_RunVisualUnitWithId request_RunVisualUnitWithId = new DataTransferObjects.Request_RunVisualUnitWithId();
                request_RunVisualUnitWithId.DashBoardId = clientDtoRequest.dashBoardId;
                // A temporary unit id takes precedence when it is set. Both -1 and 0 count as
                // unset, so temp 0 with original 17 runs unit 17, while temp 88 runs unit 88.
                request_RunVisualUnitWithId.VisualUnitId = (tempVisualUnitId != -1 && tempVisualUnitId != 0) ? tempVisualUnitId : origVisualUnitId;
                request_RunVisualUnitWithId.ViewerType = selectedViewerType;
                request_RunVisualUnitWithId.ChartSwitch = new DataTransferObjects.DTO_ChartSwitch();
                request_RunVisualUnitWithId.ChartSettings = new DataTransferObjects.DTO_ChartSettings();

                request_RunVisualUnitWithId.TableSettings = clientDtoRequest.tableSettings;
                request_RunVisualUnitWithId.forceRefresh = clientDtoRequest.forceRefresh;
                request_RunVisualUnitWithId.callerType = clientDtoRequest.callerType;
                request_RunVisualUnitWithId.BuilDQuery = clientDtoRequest.BuildQuery; 

                List<DTO_VisualUnitDetail> drillthruFilters = null;
                if(clientDtoRequest.drilldownDP != null)
                {
                    
                    // Drill-down always starts from the original unit, not the temporary one,
                    // loaded in runtime mode.
                    DTO_VisualUnit dTO_VisualUnit = VisualUnitBL.GetVisualUnit(origVisualUnitId, userContext, "runtime");

                    //deep cloning of the xaxis so that it will not overwrite the xaxis of the visual unit
                    drillthruFilters = dTO_VisualUnit.XAxisList.Select(item => (DTO_VisualUnitDetail)item.Clone()).ToList();



                    // The drill-down filters go in as dynamic filters for this run, and the bin
                    // replacements let the drilled dimensions switch to their child bins.
                    request_RunVisualUnitWithId.dynamicFilters = getDrillDownFilters(dTO_VisualUnit, clientDtoRequest.drilldownDP);

                    request_RunVisualUnitWithId.replacementBins = getDrilldownReplacementBins(dTO_VisualUnit, clientDtoRequest.drilldownDP);

                }

                int VURunTimeId = request_RunVisualUnitWithId.VisualUnitId;

                DataTransferObjects.Response_RunVisualUnitWithId response = null;

                // This unit is loaded by the resolved id (temporary or original) and supplies the
                // X axis used when the drill history is combined below.
                visualUnit = VisualUnitBL.GetVisualUnit(request_RunVisualUnitWithId.VisualUnitId);

                // response was just set to null, so this condition holds and the unit is always
                // run here.
                if (response == null || clientDtoRequest.forceRefresh == 1)
                {
                    var readUncommittedOptions = CustomTransactionOptions.CreateReadUncommittedTransactionOptions();
                        response = VisualUnitBL.RunVisualUnitWithId(currentDashboard, request_RunVisualUnitWithId, currentUser, readUncommittedOptions);
                    if (response != null)
                        response.VisualUnit.BuildQuery = clientDtoRequest.BuildQuery;

                }
                // The drill-down point is copied onto the response so that the success branch can
                // return it to the client.
                response.drilldownDP = clientDtoRequest.drilldownDP;
                //Combining the visual unit xaxis list and drilldown filters.

                if(clientDtoRequest.drilldownDP != null)
                {
                    //combine the past dimensions, present dimensions, xaxislist & y axis list and assign it
                    response.pastDrillThruVUD = (clientDtoRequest.drilldownDP.pastDrillThruVUD ?? new List<DTO_VisualUnitDetail>())
                                                .Concat(drillthruFilters ?? new List<DTO_VisualUnitDetail>())
                                                .Concat(visualUnit.XAxisList).ToList();
                }

              

               // The chosen viewer type and table settings are saved per user only when settings
               // are being applied or the viewer type changed, and never for a fullscreen view.
               if (((clientDtoRequest.tableSettings.ApplySettings == true ) || 
            clientDtoRequest.viewerTypeChanged) && response.ViewerType != VisualUnitViewerType.FULLSCREEN)
                    {
                        DataTransferObjects.Request_SaveUserVisualUnitViewerType user_SaveUserVisualUnitViewerReq = new DataTransferObjects.Request_SaveUserVisualUnitViewerType();
                        user_SaveUserVisualUnitViewerReq.VisualUnitId = response.VisualUnit.VisualUnitId;
                        // The raw requested viewer type is saved, not selectedViewerType, so a
                        // type other than 11 or 13 is stored even though the run used DATA_TABLE.
                        user_SaveUserVisualUnitViewerReq.UpdateViewerType = (VisualUnitViewerType)clientDtoRequest.viewerType;
                        user_SaveUserVisualUnitViewerReq.TableSettings = clientDtoRequest.tableSettings;
                        // When a user record exists, its IncludeInEmail value is copied into the
                        // save request.
                        DTO_UserVisualUnit user = UserVisualUnitBL.GetUserVisualUnit(tempVisualUnitId != -1 && tempVisualUnitId != 0 ? tempVisualUnitId : origVisualUnitId, currentUser);
                        if (user != null)
                        {
                            user_SaveUserVisualUnitViewerReq.IncludeInEmail = user.IncludeInEmail;
                        }
                    TracerHelper.Info("In viewerTypeChanged: Updating UpdateUserVisualUnitViewertype", "Platform", "_RunVisualUnitTableWithId");
                        if (clientDtoRequest != null)
                        {
                            TracerHelper.Info("In viewerTypeChanged: vuId:" + clientDtoRequest.visualUnitId.ToString()
                                   + " tempvuid:" + clientDtoRequest.tempVisualUnitId.ToString()
                                   + " clientDtoRequest.tableSettings.ApplySettings:" + (clientDtoRequest.tableSettings != null ? clientDtoRequest.tableSettings.ApplySettings.ToString() : "")
                                   + " clientDtoRequest.viewerTypeChanged:" + clientDtoRequest.viewerTypeChanged.ToString()
                                   + " clientDtoRequest.callerType:" + (!string.IsNullOrEmpty(clientDtoRequest.callerType) ? clientDtoRequest.callerType : "")
                                   + " EmailAddress:" + (userContext != null ? userContext.EmailAddress : ""), "Platform", "_RunVisualUnitTableWithId");
                        }
                    var response_UpdateUserVisualUnitViewertype = UserVisualUnitBL.UpdateUserVisualUnitViewertype(user_SaveUserVisualUnitViewerReq, currentUser);

                    }
    


                // Only a successful run builds table data; any other status goes to the else
                // branch and is later turned into an exception.
                if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                {
                    visualUnit = response.VisualUnit;
                    dataSetRowCount = Helper.GetDataSetRowCount(response.VisualUnitData);
                    DTO_BuildVisualUnitDataInput vuDataInput = new DTO_BuildVisualUnitDataInput();

                    // The build input uses the original unit id, even when a temporary unit was
                    // run.
                    vuDataInput.VisualUnitId = origVisualUnitId;
                    vuDataInput.ViewerType = selectedViewerType;
                    vuDataInput.VisualUnit = visualUnit;
                    vuDataInput.VisualUnitData = response.VisualUnitData;
                    vuDataInput.PageSize = clientDtoRequest.pageSize;
                    vuDataInput.PageNumber = clientDtoRequest.pageNumber;

                    // The user's stored IncludeInEmail and table settings become the starting
                    // point for the response's table settings.
                    DTO_UserVisualUnit user = UserVisualUnitBL.GetUserVisualUnit(tempVisualUnitId != -1 && tempVisualUnitId != 0 ? tempVisualUnitId : origVisualUnitId, currentUser);

                    if (user != null)
                    {
                        includeInEmail = user.IncludeInEmail;
                        runVisualUnitTableWithId.tableSettings = user.TableSettings;
                    }

                      


                    //This is needed when adding multi diemnsional elements to the report after it has been put in edit mode
                    //since the current value of the zeros flag will not be loaded in the UI
                    if (clientDtoRequest.tableSettings.ApplySettings == false && clientDtoRequest.callerType == "Explore" && tempVisualUnitId != -1 && (
                       response.VisualUnit.XAxisList.Count() >= 2 || response.VisualUnit.YAxisList.Count() >= 2))
                    {
                        // In Explore with settings not applied and a multi-dimensional layout (two
                        // or more X or Y entries), the null and zero display flags are forced off.
                        // The temp id check passes for 0 as well as for real ids.
                        runVisualUnitTableWithId.tableSettings.ShowNullOrEmpty = false;
                        runVisualUnitTableWithId.tableSettings.ShowTableZeroValues = false;
                    
                    }
                    else if(clientDtoRequest.callerType != "Default" && clientDtoRequest.callerType != "Refresh")
                    {
                        // Callers other than Default and Refresh override the stored null and zero
                        // flags with the request's values; Default and Refresh keep the user's
                        // stored flags.
                        runVisualUnitTableWithId.tableSettings.ShowNullOrEmpty = clientDtoRequest.tableSettings.ShowNullOrEmpty;
                        runVisualUnitTableWithId.tableSettings.ShowTableZeroValues = clientDtoRequest.tableSettings.ShowTableZeroValues;
                    }
                    // The response object is passed into the build, so the table settings above
                    // must be settled before this call.
                    vuDataResponse = BuildVisualUnitData(vuDataInput, clientDtoRequest, runVisualUnitTableWithId, currentUser);
                    // The snapshot count stays 0 unless the count lookup succeeds.
                    DataTransferObjects.Response_GetSnapshotCount snapshotCountRes = SnapshotBL.GetSnapshotCount(origVisualUnitId, currentUser);
                    if (snapshotCountRes.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {
                        snapshotCount = snapshotCountRes.SnapshotCount;
                    }
                    runVisualUnitTableWithId.SnapshotCount = snapshotCount;
                    // The available chart types are returned, and chartVariationType is filled
                    // through the ref argument.
                    availableChartTypes = GetAvailableChartTypes(visualUnit, ref chartVariationType);
                    runVisualUnitTableWithId.dataDisplayAsHtml = vuDataResponse.DataDisplayAsHtml;
                    runVisualUnitTableWithId.totalRows = vuDataResponse.TotalRows;
                    runVisualUnitTableWithId.pageSize = clientDtoRequest.pageSize;
                    runVisualUnitTableWithId.pageNumber = clientDtoRequest.pageNumber;
                    runVisualUnitTableWithId.totalPages = vuDataResponse.TotalPages;
                    runVisualUnitTableWithId.sqlString = response.VisualUnitQuery;
                    runVisualUnitTableWithId.IsEditAllowed = response.IsEditAllowed;
                    runVisualUnitTableWithId.ShowTablePercentages = vuDataResponse.ShowTablePercentages;

                    // A request for 11 or 13 falls back to DATA_TABLE unless the
                    // SupportWorkListForSVU setting is on, the user has the generaterounds
                    // feature, and the selected type is one of the two worklist tables.
                    if (((clientDtoRequest.viewerType == 11 || clientDtoRequest.viewerType == 13)
                        &&
                       ((AppSettingBL.GetAppSettingValue("SupportWorkListForSVU", "false", true) == false || !currentUser.IsFeatureAllowed(HLOperation.generaterounds)) || (selectedViewerType != VisualUnitViewerType.HighLightSvuTable && selectedViewerType != VisualUnitViewerType.DeviationInControlTable))
                        ))
                    {
                        runVisualUnitTableWithId.viewerType = VisualUnitViewerType.DATA_TABLE;
                    }
                    else
                    if (clientDtoRequest.viewerType == 11
                        && !currentUser.IsFeatureAllowed(HLOperation.generaterounds) && selectedViewerType == VisualUnitViewerType.HighLightSvuTable)
                    {
                        runVisualUnitTableWithId.viewerType = VisualUnitViewerType.HighLightSvuTable;
                    }
                    else if (clientDtoRequest.viewerType == 13
                       && !currentUser.IsFeatureAllowed(HLOperation.generaterounds) && selectedViewerType == VisualUnitViewerType.DeviationInControlTable)
                    {
                        runVisualUnitTableWithId.viewerType = VisualUnitViewerType.DeviationInControlTable;
                    }
                    else
                    {
                        // In every other case the requested viewer type is returned as sent.
                        runVisualUnitTableWithId.viewerType = (VisualUnitViewerType)clientDtoRequest.viewerType;
                    }
                    runVisualUnitTableWithId.isSingleVU = vuDataResponse.IsSingleVU;
                    runVisualUnitTableWithId.chartVariationType = chartVariationType.ToString();
                    runVisualUnitTableWithId.availableChartTypes = availableChartTypes;
                    runVisualUnitTableWithId.reportData = Helper.ConvertToString(vuDataResponse.ReportData);
                    runVisualUnitTableWithId.DbTimeInMillisecs = response.DbTimeInMillisecs;

                    runVisualUnitTableWithId.vuDetails = response.VisualUnit;
                    // The favourite flag is true only when a user record exists and its MyFav is
                    // 1.
                    runVisualUnitTableWithId.vuDetails.AddedToFavourite = user != null && user.MyFav == 1 ? true : false;

                    if (response.drilldownDP != null)
                    {
                        // The drill-down point is copied into the response-layer types so that the
                        // client gets back the same cell, dimension points, sort columns and ids
                        // it sent.
                        runVisualUnitTableWithId.drilldownDP = new BusinessLayer.Utils.FoundationsResponse.DrillThruDP()
                        {
                            cellId = response.drilldownDP.cellId,
                            dimDPs = response.drilldownDP.dimDPs.Select(x => new BusinessLayer.Utils.FoundationsResponse.DrillThruDimDP
                            {
                                drill = x.drill,
                                mdBId = x.mdBId,
                                mdId = x.mdId,
                                val = x.val
                            }).ToList(),
                            meId = response.drilldownDP.meId,
                            vuDeId = response.drilldownDP.vuDeId,
                            sortColumns = response.drilldownDP.sortColumns
                        };
                        // drillthruFilters is set whenever the request carries a drill-down point,
                        // and response.drilldownDP comes from that same point. This history adds
                        // the Y axis, unlike the one stored on the run response.
                        runVisualUnitTableWithId.pastDrillThruVUD = (response.drilldownDP.pastDrillThruVUD ?? new List<DTO_VisualUnitDetail>())
                                                        .Concat(drillthruFilters)
                                                        .Concat(visualUnit.XAxisList)
                                                        .Concat(visualUnit.YAxisList)
                                                        .ToList();

                    }

                    runVisualUnitTableWithId.statusCode = OperationStatusCode.SUCCESS;
                }
                else
                {
                    // On failure only the unit details and the FAILURE code are set before the
                    // shared steps below.
                    runVisualUnitTableWithId.vuDetails = response.VisualUnit;
                    runVisualUnitTableWithId.statusCode = OperationStatusCode.FAILURE;

                }

                // Creator and updater names and the formatted dates are filled for both success
                // and failure, and before the failure exception is thrown.
                runVisualUnitTableWithId.vuDetails.CreatedByFullName = VisualUnitBL.GetVUUserByFullName(userContext, runVisualUnitTableWithId.vuDetails.UserId);
                runVisualUnitTableWithId.vuDetails.UpdatedByFullName = VisualUnitBL.GetVUUserByFullName(userContext, runVisualUnitTableWithId.vuDetails.UpdatedByUserId);
                runVisualUnitTableWithId.vuDetails.LastUpdatedOnString = Helper.GetDateTimeFormattedActual(runVisualUnitTableWithId.vuDetails.LastUpdatedOn);
                runVisualUnitTableWithId.vuDetails.CreatedOnString = Helper.GetDateTimeFormattedActual(runVisualUnitTableWithId.vuDetails.CreatedOn);

                // This uses the resolved viewer type, while the params section below uses
                // selectedViewerType.
                runVisualUnitTableWithId.actionsDisplayAsHtml = GetActionsDisplaySection(false, visualUnit, origVisualUnitId, currentUser, runVisualUnitTableWithId.viewerType,
                    availableChartTypes, dataSetRowCount, null, includeInEmail, tileTotalTypeId, (currentDashboard == null ? new DataTransferObjects.DTO_DashBoard() : currentDashboard), snapshotCount, null, runVisualUnitTableWithId.tableSettings, clientDtoRequest.dashBoardId, false).ToString();
                runVisualUnitTableWithId.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(false, visualUnit, origVisualUnitId, tempVisualUnitId, currentUser, selectedViewerType,
                    availableChartTypes, dataSetRowCount, null, null, runVisualUnitTableWithId.tableSettings).ToString();

                runVisualUnitTableWithId.status = response.Status;
                runVisualUnitTableWithId.IsEditAllowed = response.IsEditAllowed;


                // The query text is copied again only when the client asked for it through
                // BuildQuery.
                if (clientDtoRequest.BuildQuery)
                {
                    runVisualUnitTableWithId.sqlString = response.VisualUnitQuery;
                }

                // A failed run is turned into an exception, so it gets the same error handling as
                // a thrown error. No Data keys are set, so its text is not shown to the user.
                if (runVisualUnitTableWithId.statusCode == OperationStatusCode.FAILURE)
                    throw new Exception("Sorry, displaying data failed! Please check the report configuration. Add appropriate filters or organizers for the selected measure.");

            }
            catch (Exception ex)
            {
                // The full message and stack trace are logged before any error-mode output is
                // built.
                TracerHelper.Info("Release Debugging:  inside exception message:" + ex.Message + " stacktrace:" + ex.StackTrace, "Platform", "_RunVisualUnitTableWithId");
                currentUser = userContext;

                if (runVisualUnitTableWithId.vuDetails != null && visualUnit != null)
                    runVisualUnitTableWithId.vuDetails.FilterableList = visualUnit.FilterableList;

                // Users with the editAnalyticsContent feature keep edit access even when the run
                // failed.
                if (currentUser.IsFeatureAllowed(HLOperation.editAnalyticsContent))
                {
                    runVisualUnitTableWithId.IsEditAllowed = true;
                }
                DataTransferObjects.DTO_UserVisualUnit user = UserVisualUnitBL.GetUserVisualUnit(tempVisualUnitId != -1 && tempVisualUnitId != 0 ? tempVisualUnitId : origVisualUnitId, currentUser);
                // The first argument true builds the actions section in error mode, using the
                // user's stored IncludeInEmail.
                runVisualUnitTableWithId.actionsDisplayAsHtml = GetActionsDisplaySection(true, visualUnit, origVisualUnitId, currentUser, selectedViewerType,
                availableChartTypes, dataSetRowCount, null, user.IncludeInEmail, tileTotalTypeId, (currentDashboard == null ? new DataTransferObjects.DTO_DashBoard() : currentDashboard), snapshotCount, null, runVisualUnitTableWithId.tableSettings, clientDtoRequest.dashBoardId, false).ToString();
                runVisualUnitTableWithId.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(true, visualUnit, origVisualUnitId, tempVisualUnitId, currentUser, selectedViewerType,
                    availableChartTypes, dataSetRowCount, null, null, null).ToString();
                // The Data keys are checked in order: UserType1ErrorMsg, FilterError, columnLimit,
                // then LoadReportTimeOut. Each one present overwrites displayMessage, so the last
                // one present wins; for example, a timeout hides a filter error.
                if (ex.Data["UserType1ErrorMsg"] != null)
                {
                    runVisualUnitTableWithId.displayMessage = ex.Data["UserType1ErrorMsg"].ToString();
                }

                runVisualUnitTableWithId.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(true, visualUnit, origVisualUnitId, tempVisualUnitId, currentUser, selectedViewerType,
                    availableChartTypes, dataSetRowCount, null, null, null).ToString();
                string FilterErrorMsg = string.Empty;
                if (ex.Data["FilterError"] != null)
                {
                    //set the display message, split [parameterid] and get the id, only for platform user append the edit link.
                    string sFilterErrorMessage = ex.Data["FilterError"].ToString();
                    if (!string.IsNullOrEmpty(sFilterErrorMessage))
                    {
                        // Splitting on both brackets puts the bracketed parameter id at index 1.
                        // For example, "Invalid filter : [45]" splits into "Invalid filter : ",
                        // "45" and "".
                        string[] messageArr = sFilterErrorMessage.Split('[', ']');

                        if (currentUser.UserTypeNum == UserType.Platform && ((string)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes", false)).ToLower() == "yes"
                            && messageArr.Length > 0)
                        {
                            string pUrl = Helper.GetNodeConfigurationAppSetting(AppSetting.PlatformURL);
                            // For platform users with BusinessParameters set to yes, "[45]" is
                            // replaced with an Edit anchor to the business-parameter edit page for
                            // that id, built from the PlatformURL setting.
                            pUrl = pUrl + "/app/admin/manage-business-parameters.aspx#/businessparameters/edit/" + messageArr[1];
                            pUrl = string.Format("<a href='{0}' target='_blank'>Edit</a>", pUrl);
                            sFilterErrorMessage = sFilterErrorMessage.Replace("[" + messageArr[1] + "]", pUrl);
                        }
                        else
                        {
                            // For other users, " : [45]" is removed and an instruction to contact
                            // IT is appended, giving "Invalid filter Please contact IT admin.".
                            sFilterErrorMessage = sFilterErrorMessage.Replace(" : [" + messageArr[1] + "]", "");
                            sFilterErrorMessage += " Please contact IT admin.";
                        }
                    }
                    // The filter message is kept so that it can be shown inside the report
                    // configuration HTML below.
                    FilterErrorMsg = sFilterErrorMessage;
                    runVisualUnitTableWithId.displayMessage = sFilterErrorMessage;
                }



                if (ex.Data[columnLimit] != null)
                {
                    runVisualUnitTableWithId.displayMessage = ex.Data[columnLimit].ToString();
                    // The trailing true is the only difference from the earlier actions call,
                    // apart from using the resolved viewer type and the includeInEmail value set
                    // in the success path.
                    runVisualUnitTableWithId.actionsDisplayAsHtml = GetActionsDisplaySection(true, visualUnit, origVisualUnitId, currentUser, runVisualUnitTableWithId.viewerType,
                                        availableChartTypes, dataSetRowCount, null, includeInEmail, tileTotalTypeId, (currentDashboard == null ? new DataTransferObjects.DTO_DashBoard() : currentDashboard), snapshotCount, null, runVisualUnitTableWithId.tableSettings, clientDtoRequest.dashBoardId, false, true).ToString();
                }
                if(ex.Data["LoadReportTimeOut"] != null)
                {
                    // A timeout flag replaces any earlier message with a fixed advice text.
                    runVisualUnitTableWithId.displayMessage = "The report is taking too long to load. Please narrow down the configuration and try again.";
                }

                int tableconfigRepId = -1;
                // An id in the exception takes precedence. Otherwise the original id is used
                // unless it is -1; for example, original -1 with temp 88 gives 88.
                if (ex.Data["VUId"] != null)
                    tableconfigRepId = int.Parse(ex.Data["VUId"].ToString());
                else
                    tableconfigRepId = clientDtoRequest.visualUnitId != -1 ? clientDtoRequest.visualUnitId : clientDtoRequest.tempVisualUnitId;
                // The unit is reloaded in runtime mode, so the configuration text describes the
                // unit that failed.
                visualUnit = VisualUnitBL.GetVisualUnit(tableconfigRepId, currentUser, "runtime");
                string reportConfigText = ReportConfigHTML(visualUnit, currentUser, "table", FilterErrorMsg, clientDtoRequest.visualUnitId);
                // The configuration HTML is attached to the exception and logged, so the error
                // handler and the trace both carry it.
                ex.Data["Table Config"] = reportConfigText;
                TracerHelper.Error($"Exception for Report Id {visualUnit?.VisualUnitId} : Message : {ex?.Message}. Stacktrace : {ex?.StackTrace}. Table Config : {reportConfigText}",
                    "Platform", "_RunVisualUnitTableWithId");
                // The user's full name is passed, with the proxy master user name or an empty
                // string when there is none.
                ErrorHandler.AppHandleError(ex, currentUser.FullName, "", currentUser.proxyMasterUserName != null ? currentUser.proxyMasterUserName : "");

            }
            // On success visualUnit is the same object as response.VisualUnit, so the names and
            // dates set earlier remain; after an exception it is the unit reloaded in the catch
            // block.
            runVisualUnitTableWithId.vuDetails = visualUnit;
            watch.Stop();
            // The status used here is the one copied from the run response, and the time covers
            // the whole call.
            runVisualUnitTableWithId.status.ServerTimeinMillsecs = watch.ElapsedMilliseconds;
            return runVisualUnitTableWithId;
        }
    }
}
