/*
 * Turns the result of running a visual unit into output for the API layer. BuildSVU walks the
 * measures of a visual unit that has no axes, reads each aggregated value from the data set,
 * resolves a user or default target given either as a literal value or as a business parameter,
 * and emits one row per measure with formatted measure, target, action and progress text.
 * RunVisualUnitChart_API runs the visual unit and, when rows come back, reconciles the requested
 * viewer type with the chart variation the unit supports. It then hands the shared response object
 * to a bar, line, pie or stacked-bar builder to fill. Afterwards it reassigns scale ids for
 * single-value and business-parameter measures, and it records the elapsed server time on the
 * response.
 */
#region -- using statements

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.BusinessLayer.Utils;
#endregion

namespace ValtaTo.BusinessLayer.RunVUBL
{
    #region -- RunVisualUnit (class) --
    public partial class RunVisualUnitBase
    {
        #region -- Methods

        /// <summary>
        /// convert the select data (dataset) to a VisualUnitData
        /// </summary>
        /// <param name="vu"></param>
        /// <param name="vuData"></param>
        /// <returns></returns>
        public static List<DTO_BuildVisualUnitDataOutputAPI> BuildSVU(DTO_VisualUnit vu, DataSet vuData)
        {
            // One output row is added per measure, so the list is empty when the visual unit has
            // any X or Y axis or no measures.
            List<DTO_BuildVisualUnitDataOutputAPI> buildSVUOutputAPIList = new List<DTO_BuildVisualUnitDataOutputAPI>();

            int visualUnitId = vu.VisualUnitId;
            var visualUnit = vu;
            DataSet visualUnitData = vuData;

            // The using block disposes the first table of the data set when the method ends, so
            // callers should not reuse that table afterwards.
            using (visualUnitData.Tables[0])
            {
                int rowCount = Helper.GetDataSetRowCount(visualUnitData);

                //build the rows only if the visual unit has no axes
                if (visualUnit.XAxisList.Count == 0 && visualUnit.YAxisList.Count == 0)
                {
                    int i = 0;
                    string cellId = string.Empty;

                    foreach (var measure in visualUnit.MeasureList)
                    {
                        var buildSVUOutputAPI = new DTO_BuildVisualUnitDataOutputAPI();
                        string action = "-";

                        // The aggregated column name is the key used to pull this measure's single
                        // value from the data set.
                        string raggregratedMeasureName = GetRawAggregratedMeasureName(measure);
                        var rubric = measure.UserRubric;

                        // The raw field value is converted to double before any formatting; the
                        // same number feeds the measure text, the progress ratio and MeasureValue.
                        double measureValue = Helper.ConvertToDouble(Helper.GetDataSetFieldValue(visualUnitData, raggregratedMeasureName));
                        //report
                        var measureDataType = measure.MetaData.DataType;
                        if (measure.MetaData.DataType == Helper.HLDataType.SingleValue)
                        {
                            measureDataType = measure.SingleValueReport.MeasureList[0].MetaData.DataType;
                        }

                        action = "-";
                        // The action column is the rubric target's type parsed into the TargetType
                        // enum and then turned back into its name; the "-" set above is
                        // overwritten here.
                        action = Helper.EnumParse<Helper.TargetType>(TargetBL.GetTargetInfo(rubric.TargetId).TargetType, false).ToString();

                        var DrillThruDP = new ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP();
                        DrillThruDP.meId = measure.MetaDataId;
                        DrillThruDP.cellId = cellId;
                        DrillThruDP.vuDeId = measure.DetailId;

                        //target
                        var targetType = Helper.TargetType.NoTarget;
                        double targetValue = 0;
                        bool isDefaultTarget = false;

                        DTO_BusinessParameter bpInfo = new DTO_BusinessParameter();
                        // A user target takes precedence over the default target, and the default
                        // is only consulted when no user target id is set; with neither, the type
                        // stays NoTarget and the value stays 0.
                        if (measure.UserTargetId > 0)
                        {
                            if (measure.UserTarget.TargetInputType == (int)Helper.TargetInputType.BusinessParameter)
                            {
                                // For a business-parameter target, TargetValue holds the parameter
                                // id rather than a number, and the parameter's converted value
                                // becomes the target; a missing parameter leaves it at -1.
                                bpInfo = BusinessParameterBL.GetBusinessParameterById(measure.UserTarget.TargetValue);
                                int bpVal = -1;
                                if (bpInfo != null)
                                {
                                    // int.Parse requires the converted parameter value to be an
                                    // integer string, and it throws otherwise.
                                    bpVal = int.Parse(BusinessParameterBL.ConvertBPValue(bpInfo));
                                }
                                targetValue = bpVal;
                                targetType = measure.UserTarget.TargetType;

                            }
                            if (measure.UserTarget.TargetInputType == (int)Helper.TargetInputType.Value)
                            {
                                targetType = measure.UserTarget.TargetType;
                                targetValue = measure.UserTarget.TargetValue;
                            }
                        }
                        else if (measure.DefaultTargetId > 0)
                        {
                            // This flag marks that the target came from the measure's default
                            // rather than the user's own setting.
                            isDefaultTarget = true;
                            if (measure.DefaultTarget.TargetInputType == (int)Helper.TargetInputType.BusinessParameter)
                            {
                                targetType = measure.DefaultTarget.TargetType;
                                bpInfo = BusinessParameterBL.GetBusinessParameterById(measure.DefaultTarget.TargetValue);
                                int bpVal = -1;
                                if (bpInfo != null)
                                {
                                    bpVal = int.Parse(BusinessParameterBL.ConvertBPValue(bpInfo));
                                }
                                // For the default target a negative result, such as the -1 left by
                                // a missing parameter, switches the type to NoTarget so no
                                // progress is computed.
                                targetValue = bpVal;
                                //the following code to check that bp value is not setup i.e returned bp value is -1
                                // then update the target type
                                if (targetValue < 0)
                                    targetType = Helper.TargetType.NoTarget;
                            }

                            if (measure.DefaultTarget.TargetInputType == (int)Helper.TargetInputType.Value)
                            {
                                targetType = measure.DefaultTarget.TargetType;
                                // A literal default value below zero is also read as "not set up"
                                // and turns the target off.
                                targetValue = measure.DefaultTarget.TargetValue;
                                //the following code to check that bp value is not setup i.e target value is -1
                                // then update the target type
                                if (targetValue < 0)
                                    targetType = Helper.TargetType.NoTarget;
                            }
                        }

                        //measure column
                        string measureName = RunVUHelper.GetFormattedMeasureName(measure);
                        //measure_Value column
                        string measureText = GetFormattedMeasureDataPoint(measure, measureValue);

                        //progres column
                        double progressValue = 0;

                        // Progress is the measure as a rounded percentage of the target; for
                        // example, a measure of 45 against a target of 60 gives 75, and 150
                        // against 60 gives 250. Math.Round uses banker's rounding, so 62.5 becomes
                        // 62.
                        if (targetType != Helper.TargetType.NoTarget)
                        {
                            if (measureValue <= targetValue)
                            {
                                progressValue = System.Math.Round((measureValue / targetValue) * (100));
                            }
                            else if (measureValue > targetValue)
                            {
                                progressValue = System.Math.Round(measureValue / targetValue * 100);
                            }
                        }


                        //target column
                        string targetText = GetVisualUnitTargetTypeText(targetType, GetFormattedMeasureDataPoint(measure, targetValue));

                        //To test BP expires value
                        if (bpInfo != null && bpInfo.ValidUntil != null && bpInfo.ValidUntil.HasValue && bpInfo.ValidUntil.Value.Date < DateTime.Now.Date)
                        {
                            targetText = "BP (" + bpInfo.Name + ") has expired.";
                            targetValue = -1;
                            targetType = Helper.TargetType.NoTarget;
                        }

                        #region --Repopulated Measures
                        // These assignments copy the computed columns into the output row;
                        // TargetType is sent as the enum name and Progress as the number followed
                        // by a percent sign.
                        buildSVUOutputAPI.Measure = measureName;
                        buildSVUOutputAPI.MeasureText = measureText;
                        buildSVUOutputAPI.MeasureValue = measureValue;
                        buildSVUOutputAPI.TargetText = targetText;
                        buildSVUOutputAPI.TargetValue = targetValue;
                        buildSVUOutputAPI.TargetType = targetType.ToString();
                        buildSVUOutputAPI.Action = action;
                        buildSVUOutputAPI.Progress = progressValue.ToString() + "%";
                        #endregion

                        i++;
                        buildSVUOutputAPIList.Add(buildSVUOutputAPI);
                    }

                }
            }

            return buildSVUOutputAPIList;
        }


        /// <summary>
        /// Runs a visual unit for chart display and fills a FoundationsResponse chart object. On
        /// success it sets statusCode OK; on a failed run it copies the service status. On an
        /// exception it builds the action HTML sections and reports the error. In each case it
        /// returns the response with the measured server time.
        /// </summary>
        public static ValtaTo.BusinessLayer.Utils.FoundationsResponse.RunVisualUnitChart RunVisualUnitChart_API(ValtaTo.BusinessLayer.Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest, DTO_User userContext)
        {
            //Stopwatch
            Stopwatch stopwatch = new Stopwatch();
            // The stopwatch covers the whole call, including the run and the chart building, and
            // its total is written to the response status at the end.
            stopwatch.Start();


            ValtaTo.BusinessLayer.Utils.FoundationsResponse.RunVisualUnitChart clientDtoResponse = new ValtaTo.BusinessLayer.Utils.FoundationsResponse.RunVisualUnitChart();


            int visualUnitId = clientDtoRequest.visualUnitId;     //Current visualUnitId
            int tempVisualUnitId = clientDtoRequest.tempVisualUnitId; //visualUnitId newly saved
            int viewerType = clientDtoRequest.viewerType;

            // The numeric viewer type from the client is parsed into the enum; the run response
            // may later replace it.
            Helper.VisualUnitViewerType vuViewerType = Helper.EnumParse<Helper.VisualUnitViewerType>(viewerType, false);
            Helper.ChartVariationType chartVariationType = Helper.ChartVariationType.None;

            List<Helper.VisualUnitViewerType> availableViewerTypes = new List<Helper.VisualUnitViewerType>();

            DTO_VisualUnit visualUnit = null;

            int totalRows = 0;

            /// User Page 
            DTO_UserDashBoard userDashBoardInfo = null;
            /// Ends User Page 

            int snapShotCount = 0;

            try
            {
                //User Page
                if (clientDtoRequest.dashBoardId != -1)
                {
                    // A dashboard id of -1 means the chart is not on a user dashboard, so no
                    // dashboard is loaded and null is passed to the run below.
                    userDashBoardInfo = UserDashBoardBL.GetUserDashBoard(clientDtoRequest.dashBoardId, userContext, null);
                }

                //User Page
                int visualUnitToUse = tempVisualUnitId != -1 ? tempVisualUnitId : visualUnitId;
                // A tempVisualUnitId other than -1 is preferred over visualUnitId, and the run
                // request carries the client's chart switch, settings and refresh flag through
                // unchanged.
                var apiRequestRVU = new Request_RunVisualUnitWithId();
                apiRequestRVU.VisualUnitId = visualUnitToUse;
                apiRequestRVU.ViewerType = vuViewerType;
                apiRequestRVU.DashBoardId = clientDtoRequest.dashBoardId;
                apiRequestRVU.ChartSwitch = clientDtoRequest.chartSwitch;
                apiRequestRVU.ChartSettings = clientDtoRequest.chartSettings;
                apiRequestRVU.forceRefresh = clientDtoRequest.forceRefresh;

                int currentVUId = apiRequestRVU.VisualUnitId;

                Response_RunVisualUnitWithId responseRunVisualUnit = null;
                if (responseRunVisualUnit == null ||
                    clientDtoRequest.forceRefresh == (int)Helper.FoundationsForceRefreshType.Yes ||
                    VisualUnitBL.IsNewVersionAvailable(responseRunVisualUnit.VisualUnit, responseRunVisualUnit.ts_whenrun))
                {
                        // The transaction options built by CustomTransactionOptions are passed
                        // into the run, which returns the data set, the visual unit and the
                        // service status together.
                        TransactionOptions transactionOptions = CustomTransactionOptions.CreateReadUncommittedTransactionOptions();
                        responseRunVisualUnit = VisualUnitBL.RunVisualUnitWithId(userDashBoardInfo == null ? null : userDashBoardInfo.db, apiRequestRVU, userContext, transactionOptions);
                }

                // The viewer type returned by the run replaces the one parsed from the request and
                // is the starting point for the checks below.
                vuViewerType = responseRunVisualUnit.ViewerType;

                if (responseRunVisualUnit.ServiceResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
                {

                    DataSet visualUnitData = responseRunVisualUnit.VisualUnitData;
                    visualUnit = responseRunVisualUnit.VisualUnit;

                    totalRows = Helper.GetDataSetRowCount(visualUnitData);
                    // Snapshot counting, chart-type detection and chart building only happen when
                    // the run returned at least one row; with zero rows the response still gets
                    // the visual unit details and an OK status.
                    if (totalRows > 0)
                    {

                        // now get the snapshot count as all else permissions passed
                        // AND  we have data to run on
                        var responseGetSnapshotCount = SnapshotBL.GetSnapshotCount(clientDtoRequest.visualUnitId, userContext);
                        if (responseGetSnapshotCount.ServiceResponse.Status.OperationStatus == MessageStatus.StatusType.Success)
                        {
                            snapShotCount = responseGetSnapshotCount.SnapshotCount;
                        }

                        // GetAvailableChartTypes also writes the chart variation through its ref
                        // argument, and that variation steers the viewer-type checks and builders
                        // below.
                        availableViewerTypes = GetAvailableChartTypes(visualUnit, ref chartVariationType);
                        if (availableViewerTypes.Count > 0)
                        {
                            DTO_ChartSwitch chartSwitch = null;
                            DTO_ChartSettings chartSettings = null;
                            // Chart switch and settings come from the user's stored visual unit,
                            // using the temporary id when one is set, and override the values the
                            // client sent for the response.
                            var userVisualUnit = UserVisualUnitBL.GetUserVisualUnit(tempVisualUnitId != -1 ? tempVisualUnitId : visualUnitId, userContext);
                            chartSwitch = userVisualUnit.ChartSwitch;
                            chartSettings = userVisualUnit.ChartSettings;

                            clientDtoResponse.chartSettings = chartSettings;
                            clientDtoResponse.chartSwitch = chartSwitch;

                            //if the chartvariation is a pie or a destack-bar, and the viewer type is faceted,
                            // change the viewer type to the non faceted one as the user has yet to decide the xasix
                            // and polyaxis combination.
                            // this would be a kind of like a warning message to the viewer   .
                            if ((chartVariationType == Helper.ChartVariationType.PieChart || chartVariationType == Helper.ChartVariationType.DestackedBarChart) &&
                                (vuViewerType == Helper.VisualUnitViewerType.FacetedBarChart || vuViewerType == Helper.VisualUnitViewerType.FacetedLineChart ||
                                vuViewerType == Helper.VisualUnitViewerType.FacetedPieChart))
                            {
                                vuViewerType = Helper.VisualUnitViewerType.DestackedBarChart;
                            }
                            else
                            {
                                if (vuViewerType == Helper.VisualUnitViewerType.DestackedBarChart
                                     && (chartVariationType != Helper.ChartVariationType.DestackedBarChart && chartVariationType != Helper.ChartVariationType.PieChart))
                                {
                                    vuViewerType = Helper.VisualUnitViewerType.FacetedBarChart;
                                }
                            }

                            // Each builder writes its chart data into clientDtoResponse; viewer
                            // types not listed here build no chart, though viewerType and
                            // totalRows are still set.
                            switch (vuViewerType)
                            {
                                case Helper.VisualUnitViewerType.FacetedPieChart:
                                    // A faceted pie request on a bar, group-bar or line variation
                                    // is drawn as a bar chart; any other variation gets the pie
                                    // builder.
                                    switch (chartVariationType)
                                    {
                                        case Helper.ChartVariationType.BarChart:
                                        case Helper.ChartVariationType.GroupBarChart:
                                        case Helper.ChartVariationType.LineChart:
                                            RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
                                            break;
                                        case Helper.ChartVariationType.None:
                                        default:
                                            RunVisualUnitChart_Pie(clientDtoRequest, clientDtoResponse, responseRunVisualUnit);
                                            break;
                                    }
                                    break;
                                case Helper.VisualUnitViewerType.FacetedBarChart:
                                    RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
                                    break;
                                case Helper.VisualUnitViewerType.FacetedLineChart:
                                    RunVisualUnitChart_Line(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
                                    break;
                                case Helper.VisualUnitViewerType.DataTable:
                                    // A data table with exactly one measure and three axes split
                                    // two and one between X and Y is drawn as a stacked bar; every
                                    // other shape falls back to the bar builder.
                                    if (visualUnit.MeasureList.Count == 1 &&
                                       ((visualUnit.XAxisList.Count == 2 && visualUnit.YAxisList.Count == 1) ||
                                       (visualUnit.XAxisList.Count == 1 && visualUnit.YAxisList.Count == 2)))
                                    {
                                        RunVisualUnitChart_StackedBar(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
                                    }
                                    else
                                    {
                                        RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
                                    }
                                    break;
                                case Helper.VisualUnitViewerType.DestackedBarChart:
                                    RunVisualUnitChart_StackedBar(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
                                    break;
                            }

                            clientDtoResponse.viewerType = vuViewerType;

                            clientDtoResponse.chartVariationType = chartVariationType.ToString();
                            clientDtoResponse.totalRows = totalRows;
                        }
                    }

                    clientDtoResponse.vuDetails = visualUnit;
                    //get the single value measures
                    List<DTO_VisualUnitDetail> svuMeasureList = clientDtoResponse.vuDetails.MeasureList.Where(m => m.SingleValueReportId > 0).ToList();
                    foreach (var svuMeasure in svuMeasureList)
                    {
                        //get the matching measure
                        int newScaleId = 0;
                        // Candidates are ordinary measures whose data type matches the data type
                        // of the first measure in this single-value report.
                        List<DTO_VisualUnitDetail> vuDetailsMeasureList = clientDtoResponse.vuDetails.MeasureList
                                                                                        .Where(m => m.MetaData.DataType == svuMeasure.SingleValueReport.MeasureList[0].MetaData.DataType &&
                                                                                                    m.SingleValueReportId == 0)
                                                                                        .ToList();
                        // One match means the single value shares that measure's scale; several
                        // matches give a new scale one above their highest, for example scales 1
                        // and 3 giving 4.
                        if (vuDetailsMeasureList.Count == 1)
                        {
                            //matching field found in vu, update the scaleId of the sv to that of the vu
                            newScaleId = vuDetailsMeasureList.First().MetaData.ScaleId;
                        }
                        else if (vuDetailsMeasureList.Count > 1)
                        {
                            newScaleId = vuDetailsMeasureList.Max(m => m.MetaData.ScaleId) + 1;
                        }
                        else
                        {
                            // With no type match, the new scale sits one above the highest scale
                            // among all ordinary measures, or stays 0 when there are none.
                            List<DTO_VisualUnitDetail> vuNonBPDetailsMeasureList = clientDtoResponse.vuDetails.MeasureList
                                                                                        .Where(m => m.SingleValueReportId == 0)
                                                                                        .ToList();
                            if (vuNonBPDetailsMeasureList.Count > 0)
                            {
                                newScaleId = vuNonBPDetailsMeasureList.Max(m => m.MetaData.ScaleId) + 1;
                            }
                        }

                        //update to the new scaleid
                        clientDtoResponse.vuDetails.MeasureList.Where(m => m.DetailId == svuMeasure.DetailId).All(m => { m.MetaData.ScaleId = newScaleId; return true; });
                    }

                    //get the bp measures
                    List<DTO_VisualUnitDetail> bpMeasures = clientDtoResponse.vuDetails.MeasureList.Where(m => m.BusinessParameterId > 0).ToList();
                    foreach (var bpMeasure in bpMeasures)
                    {

                        //get the matching measure
                        int newScaleId = 0;
                        List<DTO_VisualUnitDetail> vuDetailsMeasureList = clientDtoResponse.vuDetails.MeasureList
                                                                                        .Where(m => m.MetaData.DataType == bpMeasure.BusinessParameter.DataType &&
                                                                                                    m.BusinessParameterId == 0)
                                                                                        .ToList();
                        // The same one-match, several-match and no-match rules apply as for the
                        // single-value measures above.
                        if (vuDetailsMeasureList.Count == 1)
                        {
                            //matching field found in vu, update the scaleId of the bp to that of the vu
                            newScaleId = vuDetailsMeasureList.First().MetaData.ScaleId;
                        }
                        else if (vuDetailsMeasureList.Count > 1)
                        {
                            newScaleId = vuDetailsMeasureList.Max(m => m.MetaData.ScaleId) + 1;
                        }
                        else
                        {
                            List<DTO_VisualUnitDetail> vuNonBPDetailsMeasureList = clientDtoResponse.vuDetails.MeasureList
                                                                                        .Where(m => m.BusinessParameterId == 0)
                                                                                        .ToList();
                            if (vuNonBPDetailsMeasureList.Count > 0)
                            {
                                newScaleId = vuNonBPDetailsMeasureList.Max(m => m.MetaData.ScaleId) + 1;
                            }
                        }
                        //update to the new scaleid
                        clientDtoResponse.vuDetails.MeasureList.Where(m => m.DetailId == bpMeasure.DetailId).All(m => { m.MetaData.ScaleId = newScaleId; return true; });
                    }

                    clientDtoResponse.statusCode = OperationStatusCode.OK;

                    // The database time reported by the run is passed through so the client can
                    // compare it with the total server time.
                    clientDtoResponse.DbTimeInMillisecs = responseRunVisualUnit.DbTimeInMillisecs;
                }
                else
                {
                    clientDtoResponse.statusCode = OperationStatusCode.Failed;
                    clientDtoResponse.status = responseRunVisualUnit.ServiceResponse.Status;
                }
            }
            catch (Exception exc)
            {
                // On an exception the dashboard actions section is only built when a dashboard was
                // loaded; the parameter actions section is always built, from whatever state was
                // reached before the failure.
                if (userDashBoardInfo != null)
                    clientDtoResponse.actionsDisplayAsHtml = GetActionsDisplaySection(true, visualUnit, visualUnitId, userContext, vuViewerType, availableViewerTypes, totalRows, clientDtoResponse.chartSwitch, "N", userDashBoardInfo.db.LastUpdatedByUserId, userDashBoardInfo.db, snapShotCount, clientDtoResponse.chartSettings, null, clientDtoRequest.dashBoardId, false, false).ToString();
                clientDtoResponse.paramsActionsDisplayAsHtml = GetParamsActionsDisplaySection(true, visualUnit, visualUnitId, tempVisualUnitId, userContext, vuViewerType, availableViewerTypes, totalRows, clientDtoResponse.chartSwitch, clientDtoResponse.chartSettings, null).ToString();
                // The error is reported under the user's full name, or under a fixed label when
                // there is no user context, and execution then continues to the timing and return.
                ErrorHandler.UIHandleError(exc, userContext == null ? "null service client" : userContext.FullName);
            }

            stopwatch.Stop();
            // The elapsed time is written after the try block, so both successful and failed calls
            // report it.
            clientDtoResponse.status.ServerTimeinMillsecs = stopwatch.ElapsedMilliseconds;
            return clientDtoResponse;
        }
        #endregion

        #region -- Methods Protected --
        /// <summary>
        /// Line charts reuse the bar builder with identical arguments, so the viewer type passed in
        /// is what lets the output tell them apart.
        /// </summary>
        protected static bool RunVisualUnitChart_Line(ValtaTo.BusinessLayer.Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest, ValtaTo.BusinessLayer.Utils.FoundationsResponse.RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit, Helper.ChartVariationType chartVariationType, DTO_ChartSwitch chartSwitch, DTO_ChartSettings chartSettings, Helper.VisualUnitViewerType vuViewerType)
        {

            return RunVisualUnitChart_Bar(clientDtoRequest, clientDtoResponse, responseRunVisualUnit, chartVariationType, chartSwitch, chartSettings, vuViewerType);
        }
        #endregion
    }
    #endregion
}
