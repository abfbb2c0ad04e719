/*
 * Runs a visual unit for chart display and builds the client response, and separately builds only
 * the action menus for a visual unit. _RunVisualUnitChart loads the unit, adds drill-down filters
 * when a drill-down data point is given, runs the query through VisualUnitBL, reconciles the
 * viewer type with the user's saved preference, then hands off to a builder for the chart type
 * before regrouping measure scales and rendering action HTML. Exceptions in its main path become
 * failure-state action HTML plus a display message instead of propagating. getVisualUnitActions
 * reuses the same two HTML renderers without running a query, taking the row count from the
 * client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Transactions;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// A tempVisualUnitId other than -1 takes precedence over visualUnitId wherever the unit is
        /// loaded, run or looked up as a user preference, and a dashBoardId of -1 means no
        /// dashboard.
        /// </summary>
        public static ClientDtoResponse _RunVisualUnitChart(FoundationsRequest.RunVisualUnitChart clientDtoRequest, bool v3Mode  = false, DTO_User userContext = null)
        {
            RunVisualUnitChart clientDtoResponse = new RunVisualUnitChart();
            int viewerTypeToSelect = clientDtoRequest.viewerType;
            // A Map request falls back to Table when EnableHeatmap() returns a negative value. For
            // example, the Map value with EnableHeatmap() returning -1 becomes the Table value,
            // while any other viewer type passes through unchanged.
            viewerTypeToSelect = viewerTypeToSelect == (int)Helper.VisualUnitViewerType.Map && EnableHeatmap() < 0 ? (int)Helper.VisualUnitViewerType.Table : viewerTypeToSelect;
            Helper.VisualUnitViewerType viewerType = Helper.EnumParse<Helper.VisualUnitViewerType>(viewerTypeToSelect);
            List<Helper.VisualUnitViewerType> availableChartTypes = new List<Helper.VisualUnitViewerType>();
            // The stopwatch spans the main path and the catch path, and its elapsed milliseconds
            // are written to status.ServerTimeinMillsecs just before returning.
            var timer = new Stopwatch();
            timer.Start();

            // Loaded before the try block so the catch path can still pass it to the failure HTML.
            // If this call throws, the exception reaches the caller rather than the catch below.
            DTO_VisualUnit visualUnit = VisualUnitBL.GetVisualUnit(clientDtoRequest.tempVisualUnitId != -1 ? clientDtoRequest.tempVisualUnitId : clientDtoRequest.visualUnitId, userContext, "displaytime");

            // Stays "N" unless a saved user visual unit is found on the path where there are data
            // rows and available chart types.
            string includeInEmail = "N";
            DTO_User userDB = null;
            try
            {
                userDB = userContext;
                int tempVisualUnitId = clientDtoRequest.tempVisualUnitId;
                Helper.ChartVariationType chartVariationType = Helper.ChartVariationType.None;
                int nDataRows = 0;

                int visualUnitId = clientDtoRequest.visualUnitId;
                DTO_UserDashBoard userDashBoard = null;
                int snapShotCount = 0;
                // With no dashboard, userDashBoard stays null, and the later calls substitute -1
                // for the last-updater id and an empty DTO_DashBoard.
                if (clientDtoRequest.dashBoardId != -1)
                {
                    userDashBoard = UserDashBoardBL.GetUserDashBoard(clientDtoRequest.dashBoardId, userContext);
                }

                // The run request mirrors the client request, using the temp id when one is given,
                // so the query reflects unsaved edits.
                Request_RunVisualUnitWithId dtoRequest = new Request_RunVisualUnitWithId();
                dtoRequest.VisualUnitId = tempVisualUnitId != -1 ? tempVisualUnitId : visualUnitId;
                dtoRequest.ViewerType = viewerType;
                dtoRequest.DashBoardId = clientDtoRequest.dashBoardId;
                dtoRequest.ChartSwitch = clientDtoRequest.chartSwitch;
                dtoRequest.ChartSettings = clientDtoRequest.chartSettings;
                dtoRequest.forceRefresh = clientDtoRequest.forceRefresh;
                dtoRequest.BuilDQuery = clientDtoRequest.BuildQuery;
                List<DTO_VisualUnitDetail> vuYAxisesToDrillDown = null;
                // For a drill-down, the runtime version of the base unit supplies the filters and
                // replacement bins for the clicked data point. Its X-axis details are cloned and
                // kept for the drill-through history built below.
                if (clientDtoRequest.drilldownDP != null)
                {
                    DTO_VisualUnit tempVisualUnit = VisualUnitBL.GetVisualUnit(visualUnitId, userContext, "runtime");
                    vuYAxisesToDrillDown = tempVisualUnit.XAxisList.Select(item => (DTO_VisualUnitDetail)item.Clone()).ToList();
                    dtoRequest.dynamicFilters = getDrillDownFilters(tempVisualUnit, clientDtoRequest.drilldownDP);
                    dtoRequest.replacementBins = getDrilldownReplacementBins(tempVisualUnit, clientDtoRequest.drilldownDP);
                }
                Response_RunVisualUnitWithId serverDtoResponse = null;

                if (serverDtoResponse == null || clientDtoRequest.forceRefresh == 1 || VisualUnitBL.IsNewVersionAvailable(serverDtoResponse.VisualUnit, serverDtoResponse.ts_whenrun))
                {
                    // The options from CreateReadUncommittedTransactionOptions are passed to the
                    // run together with the dashboard's db object, or null when there is no
                    // dashboard.
                    var transactionOptions = CustomTransactionOptions.CreateReadUncommittedTransactionOptions();
                    serverDtoResponse = VisualUnitBL.RunVisualUnitWithId(userDashBoard != null ? userDashBoard.db : null, dtoRequest, userDB, transactionOptions);
                }
                // Copying the request's data point onto the server response lets the history build
                // here and the response conversion further down both read it from one place.
                serverDtoResponse.drilldownDP = clientDtoRequest.drilldownDP;
                // The history is the prior path, then the cloned base X axes, then the loaded
                // unit's X and Y axes. For example, 2 past details, 1 base X axis, 1 X axis and 2
                // Y axes give 6 entries.
                if (clientDtoRequest.drilldownDP != null)
                clientDtoResponse.pastDrillThruVUD = (serverDtoResponse.drilldownDP.pastDrillThruVUD ?? new List<DTO_VisualUnitDetail>()).Concat(vuYAxisesToDrillDown).Concat(visualUnit.XAxisList).Concat(visualUnit.YAxisList).ToList();
                // Fills chartVariationType by reference; that value later decides whether a Pie
                // request is drawn by the Pie or the Bar builder.
                availableChartTypes = GetAvailableChartTypes(serverDtoResponse.VisualUnit, ref chartVariationType);
                DTO_UserVisualUnit userVisualUnit = UserVisualUnitBL.GetUserVisualUnit(tempVisualUnitId != -1 ? tempVisualUnitId : visualUnitId, userDB);
                if (userVisualUnit != null)
                {
                    // A client-flagged change wins and is parsed from the raw requested value;
                    // otherwise the user's saved viewer type replaces the request. Without a saved
                    // record, the value parsed earlier stands.
                    viewerType = clientDtoRequest.viewerTypeChanged ? Helper.EnumParse<Helper.VisualUnitViewerType>(clientDtoRequest.viewerType) : userVisualUnit.ViewerType;
                    serverDtoResponse.ViewerType = Helper.EnumParse<Helper.VisualUnitViewerType>(viewerType);
                    serverDtoResponse.ViewerType = viewerType;
                }
                // Any of the three client flags triggers a save of viewer type, chart switch and
                // chart settings. The saved IncludeInEmail value is carried over when a record
                // exists, and updateAllUsers is passed as false.
                if (clientDtoRequest.chartSettings.ApplySettings || clientDtoRequest.chartSwitch.ApplySwitchValues || clientDtoRequest.viewerTypeChanged)
                {
                    Request_SaveUserVisualUnitViewerType userViewerTypeReq = new Request_SaveUserVisualUnitViewerType();
                    userViewerTypeReq.VisualUnitId = serverDtoResponse.VisualUnit.VisualUnitId;
                    userViewerTypeReq.UpdateViewerType = viewerType;
                    userViewerTypeReq.ChartSwitch = clientDtoRequest.chartSwitch;
                    userViewerTypeReq.ChartSettings = clientDtoRequest.chartSettings;
                    if (userVisualUnit != null)
                    {
                        userViewerTypeReq.IncludeInEmail = userVisualUnit.IncludeInEmail;
                    }
                    UserVisualUnitBL.UpdateUserVisualUnitViewertype(userViewerTypeReq, userDB, updateAllUsers: false);
                    serverDtoResponse.ViewerType = viewerType;
                }
                // Only a Success status builds chart output. Any other status marks the response
                // as failed and copies the server status, but action HTML is still rendered below.
                if (serverDtoResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
                {                        
                        // The using block disposes the returned DataSet when the block ends, so
                        // nothing after it may read serverDtoResponse.VisualUnitData.
                        using (DataSet dsVisualUnitData = serverDtoResponse.VisualUnitData)
                        {
                            // Replaces the unit loaded at the start with the one returned by the
                            // run. Later scale fix-ups, vuDetails and the action HTML all use this
                            // instance.
                            visualUnit = serverDtoResponse.VisualUnit;
                            nDataRows = Helper.GetDataSetRowCount(dsVisualUnitData);
                            // With zero rows, snapshot count, chart settings and chart data are
                            // all skipped, and totalRows, viewerType and availableChartTypes keep
                            // their defaults.
                            if (nDataRows > 0)
                            {
                                // The snapshot count is looked up by visualUnitId even when a temp
                                // id was run, and it stays 0 if the lookup does not succeed.
                                Response_GetSnapshotCount serverDtoRespnoseSnapshot = SnapshotBL.GetSnapshotCount(clientDtoRequest.visualUnitId, userDB);
                                if (serverDtoRespnoseSnapshot.Status.OperationStatus == MessageStatus.StatusType.Success)
                                {
                                    snapShotCount = serverDtoRespnoseSnapshot.SnapshotCount;
                                }
                                clientDtoResponse.SnapshotCount = snapShotCount;
                                if (availableChartTypes.Count > 0)
                                {
                                    // Re-read after the possible save above, so the response
                                    // carries the settings that were just stored rather than the
                                    // earlier record.
                                    userVisualUnit = UserVisualUnitBL.GetUserVisualUnit(tempVisualUnitId != -1 ? tempVisualUnitId : visualUnitId, userDB);
                                    if (userVisualUnit != null)
                                    {
                                        clientDtoResponse.chartSettings = userVisualUnit.ChartSettings;
                                        clientDtoResponse.chartSwitch = userVisualUnit.ChartSwitch;
                                        var chartSwitch = userVisualUnit.ChartSwitch;
                                        var chartSettings = userVisualUnit.ChartSettings;
                                        includeInEmail = userVisualUnit.IncludeInEmail;

                                        visualUnit.ChartSwitch = userVisualUnit.ChartSwitch;
                                        visualUnit.ChartSettings = userVisualUnit.ChartSettings;


                                        // ShowStacked maps Bar to StackedBar and HBar to
                                        // StackedHBar; when it is off, the stacked types map back.
                                        // For example, a saved StackedHBar with ShowStacked false
                                        // is drawn and returned as HBar. Other viewer types pass
                                        // through.
                                        if (chartSettings.ShowStacked)
                                        {
                                            switch (viewerType)
                                            {
                                                case Helper.VisualUnitViewerType.Bar:
                                                    viewerType = Helper.VisualUnitViewerType.StackedBar;
                                                    break;
                                                case Helper.VisualUnitViewerType.HBar:
                                                    viewerType = Helper.VisualUnitViewerType.StackedHBar;
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            switch (viewerType)
                                            {
                                                case Helper.VisualUnitViewerType.StackedBar:
                                                    viewerType = Helper.VisualUnitViewerType.Bar;
                                                    break;
                                                case Helper.VisualUnitViewerType.StackedHBar:
                                                    viewerType = Helper.VisualUnitViewerType.HBar;
                                                    break;
                                            }
                                        }

                                        // Pie turns chart summation off and, for multiple-Y or
                                        // DateTime variations, is drawn by the Bar builder while
                                        // still passing Pie as the viewer type. HBar is drawn as
                                        // Bar, but the response still reports HBar. Table and
                                        // other unlisted types get no builder call and only
                                        // receive the metadata assigned below.
                                        switch (viewerType)
                                        {
                                            case Helper.VisualUnitViewerType.Pie:                                        
                                                chartSettings.ShowChartSummation = false;
                                                switch (chartVariationType)
                                                {
                                                    case Helper.ChartVariationType.MultipleYSimple:
                                                    case Helper.ChartVariationType.MultipleYWithGrouping:
                                                    case Helper.ChartVariationType.MultipleYWithScaleGrouping:
                                                    case Helper.ChartVariationType.DateTime:
                                                        RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, serverDtoResponse, chartVariationType, chartSwitch, chartSettings, viewerType);
                                                        break;
                                                    default:
                                                        RunVisualUnitChart_Pie(clientDtoRequest, clientDtoResponse, serverDtoResponse);
                                                        break;
                                                }
                                                break;
                                            case Helper.VisualUnitViewerType.Bar:
                                            case Helper.VisualUnitViewerType.StackedBar:
                                            case Helper.VisualUnitViewerType.StackedHBar:
                                                RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, serverDtoResponse, chartVariationType, chartSwitch, chartSettings, viewerType);
                                                break;
                                            case Helper.VisualUnitViewerType.HBar:
                                                RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, serverDtoResponse, chartVariationType, chartSwitch, chartSettings, Helper.VisualUnitViewerType.Bar);
                                                break;
                                            case Helper.VisualUnitViewerType.Line:
                                                RunVisualUnitChart_Line(clientDtoRequest, clientDtoResponse, serverDtoResponse, chartVariationType, chartSwitch, chartSettings, viewerType);
                                                break;
                                            case Helper.VisualUnitViewerType.Scatter:
                                                RunVisualUnitChart_Scatter(clientDtoRequest, clientDtoResponse, serverDtoResponse, chartVariationType, chartSwitch, chartSettings, viewerType);
                                                break;
                                            case Helper.VisualUnitViewerType.Map:
                                                RunVisualUnitChart_HeatMap(clientDtoRequest, clientDtoResponse, serverDtoResponse);
                                                break;
                                        }

                                        clientDtoResponse.viewerType = viewerType;
                                        clientDtoResponse.chartVariationType = chartVariationType.ToString();
                                        clientDtoResponse.availableChartTypes = availableChartTypes;
                                        // The export address is the configured site URL followed
                                        // by the chart-image API path.
                                        clientDtoResponse.exportChartFullUrl = string.Format("{0}/API/v3/visualunit/SaveChartAsImage", Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.Url_Site));
                                        clientDtoResponse.totalRows = nDataRows;
                                        // Set here only on the chart path. A BuildQuery request
                                        // sets it again further down whether or not any rows came
                                        // back.
                                        clientDtoResponse.sqlString = serverDtoResponse.VisualUnitQuery;


                                    }
                                }
                            }

                            //Whenever there is more than 1 measure on same dimensionproperty, such measures should always be on the same Y axis on client
                            //even though they may not be on same scale type (eg. date time series). Such measures are forcefully put on same scale group on server
                            clientDtoResponse.vuDetails = visualUnit;
                            // Each measure with a positive SingleValueReportId is moved to a scale
                            // group by matching the data type of its report's first measure
                            // against measures that do not come from a single-value report.
                            var svuMeasures = clientDtoResponse.vuDetails.MeasureList.Where(m => m.SingleValueReportId > 0).ToList();
                            foreach (var svuMeasure in svuMeasures)
                            {
                                int newScaleId = 0;
                                var personalMeasureListItems = clientDtoResponse.vuDetails.MeasureList.Where(m => m.MetaData.DataType == svuMeasure.SingleValueReport.MeasureList[0].MetaData.DataType
                                                                                                            && m.SingleValueReportId == 0).ToList();
                                // One match reuses its ScaleId, and several matches take the
                                // largest ScaleId plus one. For example, one match with ScaleId 2
                                // gives 2, and matches with ScaleIds 1 and 3 give 4.
                                if (personalMeasureListItems.Count == 1) newScaleId = personalMeasureListItems.First().MetaData.ScaleId;
                                else if (personalMeasureListItems.Count > 1) newScaleId = personalMeasureListItems.Max(m => m.MetaData.ScaleId) + 1;
                                else
                                {
                                    // With no matching data type, the new group is one past the
                                    // largest ScaleId among measures not from a single-value
                                    // report. If there are none, the default of 0 stays.
                                    var personalMeasureListItems2 = clientDtoResponse.vuDetails.MeasureList.Where(m => m.SingleValueReportId == 0).ToList();
                                    if (personalMeasureListItems2.Count > 0) newScaleId = personalMeasureListItems2.Max(m => m.MetaData.ScaleId) + 1;
                                }

                                // All is used only for its side effect; the lambda returns true,
                                // so every measure sharing this DetailId is visited and updated.
                                clientDtoResponse.vuDetails.MeasureList.Where(m => m.DetailId == svuMeasure.DetailId).All(m => { m.MetaData.ScaleId = newScaleId; return true; });
                            }

                            //Whenever there is more than 1 measure on same business parameter  it should always be on the same Y axis on client
                            //even though they may not be on same scale type (eg. date time series). Such measures are forcefully put on same scale group on server
                            var bpMeasures = clientDtoResponse.vuDetails.MeasureList.Where(m => m.BusinessParameterId > 0).ToList();
                            // Each measure tied to a business parameter joins the scale group of
                            // the first measure with the same data type that has no business
                            // parameter.
                            foreach (var bpMeasure in bpMeasures)
                            {
                                int newScaleId = 0;
                                var personalMeasureListItems = clientDtoResponse.vuDetails.MeasureList.Where(m => m.MetaData.DataType == bpMeasure.BusinessParameter.DataType
                                                                                                            && m.BusinessParameterId == 0).ToList();                                
                                if (personalMeasureListItems.Count >= 1) newScaleId = personalMeasureListItems.First().MetaData.ScaleId;                                
                                else
                                {                                    
                                    // With no such measure, the integer value of the parameter's
                                    // DataType enum becomes the ScaleId. For example, an enum
                                    // value of 3 gives ScaleId 3.
                                    newScaleId = (int)bpMeasure.BusinessParameter.DataType;                                   
                                }

                                clientDtoResponse.vuDetails.MeasureList.Where(m => m.DetailId == bpMeasure.DetailId).All(m => { m.MetaData.ScaleId = newScaleId; return true; });
                            }
                            // Success is set only after the scale regrouping, so an exception
                            // there leaves the status unset and goes to the catch path.
                            clientDtoResponse.statusCode = OperationStatusCode.Success;
                        }                   
                }
                else
                {
                    clientDtoResponse.statusCode = OperationStatusCode.Failure;
                    clientDtoResponse.status = serverDtoResponse.Status;
                }                   
                
                // Assigned whatever the status, so a failed run still returns the unit's details
                // with the action HTML.
                clientDtoResponse.vuDetails = visualUnit;
                // Rendered in the non-failed mode with the final viewer type, row count and
                // snapshot count. Chart switch and settings are null unless the chart path filled
                // them.
                clientDtoResponse.actionsDisplayAsHtml = GetActionsDisplaySection(false, visualUnit, visualUnitId, userDB, viewerType, availableChartTypes, nDataRows, clientDtoResponse.chartSwitch, includeInEmail, userDashBoard != null ? userDashBoard.db.LastUpdatedByUserId : -1, userDashBoard != null ? userDashBoard.db : new DTO_DashBoard(), snapShotCount, clientDtoResponse.chartSettings, null, clientDtoRequest.dashBoardId, clientDtoRequest.Is3DView).ToString();
                clientDtoResponse.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(false, visualUnit, visualUnitId, tempVisualUnitId, userDB, viewerType, availableChartTypes, nDataRows, clientDtoResponse.chartSwitch, clientDtoResponse.chartSettings).ToString();
                // Reads the Enable3DChartView setting with "No" as its default and converts it to
                // a bool.
                clientDtoResponse.enable3dView = Helper.ConvertToBool(AppSettingBL.GetAppSetting("Enable3DChartView", "No", false));

                //append dbtime to client dto
                clientDtoResponse.DbTimeInMillisecs = serverDtoResponse.DbTimeInMillisecs;

                // Converts the server's drill-down data point into the response type, copying each
                // dimension data point field by field.
                if(serverDtoResponse.drilldownDP != null)
                {
                    clientDtoResponse.drilldownDP = new FoundationsResponse.DrillThruDP
                    {
                        cellId = serverDtoResponse.drilldownDP.cellId,
                        dimDPs = serverDtoResponse.drilldownDP.dimDPs.Select(x => new FoundationsResponse.DrillThruDimDP { drill = x.drill, mdBId = x.mdBId, mdId = x.mdId, val = x.val }).ToList()
                        ,
                        meId = serverDtoResponse.drilldownDP.meId,
                        vuDeId = serverDtoResponse.drilldownDP.vuDeId,
                        sortColumns = serverDtoResponse.drilldownDP.sortColumns
                    };

                    // Recomputed from the unit returned by the run, so it replaces the history
                    // assigned earlier in this method.
                    clientDtoResponse.pastDrillThruVUD =
                    (serverDtoResponse.drilldownDP.pastDrillThruVUD ?? new List<DTO_VisualUnitDetail>())
                    .Concat(vuYAxisesToDrillDown).Concat(visualUnit.XAxisList).Concat(visualUnit.YAxisList)
                    .ToList();
                }

                // Returns the generated query text whenever the client asked to build the query,
                // including runs that returned no rows.
                if (clientDtoRequest.BuildQuery)
                {
                    clientDtoResponse.sqlString = serverDtoResponse.VisualUnitQuery;
                }


            }
            catch (Exception e)
            {
                userDB = userContext;
                // The catch path renders both HTML sections in failure mode, with zero rows and
                // zero snapshots, using the dashboard fetched by its raw id.
                DTO_DashBoard userDashBoard = DashBoardBL.GetDashBoard(clientDtoRequest.dashBoardId);                

                clientDtoResponse.actionsDisplayAsHtml = GetActionsDisplaySection(true, visualUnit, clientDtoRequest.visualUnitId, userDB, viewerType, availableChartTypes, 0, clientDtoResponse.chartSwitch, includeInEmail, userDashBoard.LastUpdatedByUserId, userDashBoard, 0, clientDtoResponse.chartSettings, null, clientDtoRequest.dashBoardId).ToString();
                clientDtoResponse.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(true, null, clientDtoRequest.visualUnitId, clientDtoRequest.tempVisualUnitId, userDB, viewerType, availableChartTypes, 0, clientDtoResponse.chartSwitch, clientDtoResponse.chartSettings).ToString();

                string errorMsgForUI = string.Empty;
                // A FilterError entry is split on square brackets, and parts[1] is the text inside
                // the first bracket pair. For example, "X : [12]" splits into "X : ", "12" and an
                // empty string.
                if (e.Data["FilterError"] != null)
                {
                    string FilterError = e.Data["FilterError"].ToString();

                    if (!string.IsNullOrEmpty(FilterError))
                    {
                        string[] parts = FilterError.Split('[', ']');

                        // For a developer user with the BusinessParameters setting "yes", the
                        // bracketed id becomes an Edit link to that business parameter's edit
                        // page. Otherwise " : [12]" is removed and the contact note is appended,
                        // turning "X : [12]" into "X Please contact IT admin.".
                        if (userDB.UserTypeNum == Helper.UserType.DeveloperUser && ((string)AppSettingBL.GetAppSettingValue("BusinessParameters", "yes")).ToLower() == "yes" && parts.Length != 0)
                        {
                            string baseBpLink = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.Url_Site);
                            baseBpLink += "/app/admin/manage-business-parameters.aspx#/businessparameters/edit/" + parts[1];
                            string bpLink = string.Format("<a href='{0}' target='_blank'>Edit</a>", baseBpLink);

                            FilterError = FilterError.Replace("[" + parts[1] + "]", bpLink);
                        }
                        else
                        {
                            FilterError = FilterError.Replace(" : [" + parts[1] + "]", "");
                            FilterError += " Please contact IT admin.";
                        }
                    }

                    errorMsgForUI = FilterError;
                    clientDtoResponse.displayMessage = FilterError;
                }

                int visualUnitId = -1;

                // A VUId carried on the exception wins. Otherwise visualUnitId is used unless it
                // is -1, which is the reverse of the temp-first order in the main path.
                if (e.Data["VUId"] != null)
                    visualUnitId = int.Parse(e.Data["VUId"].ToString());
                else
                    visualUnitId = clientDtoRequest.visualUnitId != -1 ? clientDtoRequest.visualUnitId : clientDtoRequest.tempVisualUnitId;

                visualUnit = VisualUnitBL.GetVisualUnit(visualUnitId, userDB, "runtime");

                // The popup HTML is built from the reloaded runtime unit and includes the filter
                // error message, which is empty when there was none.
                string errorForPopup = ReportConfigHTML(visualUnit, userDB, "chart", errorMsgForUI, clientDtoRequest.visualUnitId);

                ErrorHandler.UIHandleError(e, errorForPopup);
                // The HTML-encoded message and stack trace are stored on the exception only once,
                // so an entry that is already present is reused. Either way it overwrites any
                // FilterError text placed in displayMessage above.
                if (e.Data["UserType1ErrorMsg"] == null)
                {
                    string UserType1ErrorMsg = string.Format("<br/><b>Message</b>: {0} <br/><b>StackTrace</b>: {1}", WebUtility.HtmlEncode(e.Message), WebUtility.HtmlEncode(e.StackTrace));
                    e.Data.Add("UserType1ErrorMsg", UserType1ErrorMsg);
                }
                clientDtoResponse.displayMessage = e.Data["UserType1ErrorMsg"].ToString();
               
            }

            timer.Stop();
            // The elapsed milliseconds are written to the status object, which the catch path does
            // not replace.
            clientDtoResponse.status.ServerTimeinMillsecs = timer.ElapsedMilliseconds;

            return clientDtoResponse;
        }

        /// <summary>
        /// Builds only the two action HTML sections for a visual unit without running its query.
        /// The viewer type is fixed at Table, and chart switch and settings are passed as null.
        /// </summary>
        public static DTO_Actions getVisualUnitActions(FoundationsRequest.RunVisualUnitWithId clientDtoRequest, DTO_User userContext)
        {
            DTO_Actions clientDtoResponse = new DTO_Actions();
            Helper.VisualUnitViewerType viewerType =  Helper.VisualUnitViewerType.Table;
            DTO_VisualUnit visualUnit = null;
            Helper.ChartVariationType chartVariationType = Helper.ChartVariationType.None;
            List<Helper.VisualUnitViewerType> availableChartTypes = new List<Helper.VisualUnitViewerType>();
            string includeInEmail = "N";
            int nDataRows = 0;
            Response_RunVisualUnitWithId serverDtoResponse = null;
            DTO_UserDashBoard userDashBoard = null;
            int snapShotCount = 0;

            int visualUnitId = clientDtoRequest.visualUnitId;
            int tempVisualUnitId = clientDtoRequest.tempVisualUnitId;

            try
            {


                if (clientDtoRequest.dashBoardId != -1)
                {
                    userDashBoard = UserDashBoardBL.GetUserDashBoard(clientDtoRequest.dashBoardId, userContext);
                }

                // serverDtoResponse is still null here, so the row count is the client-supplied
                // totalRows when nonzero and otherwise 0. For example, totalRows 25 gives 25, and
                // totalRows 0 gives 0.
                nDataRows = (serverDtoResponse == null && clientDtoRequest.totalRows != 0) ? clientDtoRequest.totalRows : ((serverDtoResponse != null && serverDtoResponse.VisualUnitData != null) ? Helper.GetDataSetRowCount(serverDtoResponse.VisualUnitData) : 0);

                DTO_UserVisualUnit userVisualUnit = UserVisualUnitBL.GetUserVisualUnit(visualUnitId, userContext);

                // The unit is taken from the user's saved record for visualUnitId, not the temp
                // id. When basevu is null, both HTML fields are left unset.
                visualUnit = userVisualUnit.basevu;

                if (visualUnit != null)
                {

                    // A failed snapshot lookup leaves the count at 0 rather than stopping the
                    // render.
                    Response_GetSnapshotCount serverDtoRespnoseSnapshot = SnapshotBL.GetSnapshotCount(visualUnitId, userContext);
                    if (serverDtoRespnoseSnapshot.Status.OperationStatus == MessageStatus.StatusType.Success)
                    {
                        snapShotCount = serverDtoRespnoseSnapshot.SnapshotCount;
                    }

                    availableChartTypes = GetAvailableChartTypes(visualUnit, ref chartVariationType);
                    includeInEmail = userVisualUnit.IncludeInEmail;

                    // The failure mode comes from the client's IsReportFailed flag, so a report
                    // that failed to run can still get menus that match its failed state.
                    clientDtoResponse.actionsDisplayAsHtml = GetActionsDisplaySection(clientDtoRequest.IsReportFailed, visualUnit, visualUnitId, userContext, viewerType, availableChartTypes, nDataRows, null, includeInEmail, userDashBoard != null ? userDashBoard.db.LastUpdatedByUserId : -1, userDashBoard != null ? userDashBoard.db : new DTO_DashBoard(), snapShotCount, null, null, clientDtoRequest.dashBoardId).ToString();
                    clientDtoResponse.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(clientDtoRequest.IsReportFailed, visualUnit, visualUnitId, tempVisualUnitId, userContext, viewerType, availableChartTypes, nDataRows, null, null, null).ToString();

                }

            }
            catch (Exception e)
            {
                // Renders failure-mode HTML from whatever values were gathered before the
                // exception. A unit that was never loaded is passed as null.
                clientDtoResponse.actionsDisplayAsHtml = GetActionsDisplaySection(true, visualUnit, visualUnitId, userContext, viewerType, availableChartTypes, nDataRows, null, includeInEmail, userDashBoard != null ? userDashBoard.db.LastUpdatedByUserId : -1, userDashBoard != null ? userDashBoard.db : new DTO_DashBoard(), snapShotCount, null, null, clientDtoRequest.dashBoardId).ToString();
                clientDtoResponse.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(true, visualUnit, visualUnitId, tempVisualUnitId, userContext, viewerType, availableChartTypes, nDataRows, null, null, null).ToString();

                // The logged context is the user's full name, or "null service client" when there
                // is no user, followed by the request's text.
                ErrorHandler.UIHandleError(e, (userContext == null ? "null service client" : userContext.FullName) + "clientDtoRequest:" + clientDtoRequest.ToString());
            }


            return clientDtoResponse;
        }




    }
}
