/*
 * Turns the result rows of a visual unit query into a chart response for the client: category
 * labels, one data series per measure, drill-through records for each data point, and, for
 * two-dimension charts, a filter list and its HTML. RunVisualUnitChart_Bar takes the first table
 * of the result data set and branches on the chart variation. Some variations are handed whole to
 * other methods, while the one-dimension and two-dimension pie, fever, tree, radial and scatter
 * variations are built here. Categories and series values are read from the same table in the same
 * row order, so index i of the category list matches index i of every series. Output is capped
 * below 900 categories, with a message when the table holds more than 900 rows, and displayChart
 * is set only when at least one series was added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataTransferObjects;

using utils = ValtaTo.Utilities;
using hlhelper = ValtaTo.Utilities.Helper;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        #region METHODS: Helper-Methods
        /// <summary>
        /// Fills the chart response for bar, line, pie, fever, tree, radial and scatter chart variations
        /// </summary>
        /// <returns>Always true</returns>
        protected static bool RunVisualUnitChart_Bar(FoundationsRequest.RunVisualUnitChart clientDtoRequest,
                                                 FoundationsResponse.RunVisualUnitChart clientDtoResponse,
                                                 DataTransferObjects.Response_RunVisualUnitWithId responseRunVisualUnit,
                                                 hlhelper.ChartVariationType chartVariationType,
                                                 DataTransferObjects.DTO_ChartSwitch chartSwitch,
                                                 DataTransferObjects.DTO_ChartSettings chartSettings,
                                                 hlhelper.VisualUnitViewerType vuViewerType)
        {
            // The two-dimension branch disposes this data set in its finally block, so code after
            // that branch must not read it again.
            DataSet responseDS = responseRunVisualUnit.VisualUnitData;
            // The visual unit definition supplies the X axis, Y axis and measure lists that decide
            // which columns are read from the table below.
            DataTransferObjects.DTO_VisualUnit dtoVisualUnit = responseRunVisualUnit.VisualUnit;

            // When GetDataSetRowCount reports no rows, nothing is built: the switch is skipped, no
            // series are added and displayChart is left as it was, though the method still returns
            // true.
            if (hlhelper.GetDataSetRowCount(responseDS) > 0)
            {
                // Only the first table of the data set is used; the using block disposes it when
                // the switch finishes, so every branch must finish reading it inside this block.
                using (DataTable visualUnitTable = responseDS.Tables[0])
                {

                    #region Chart_Bar_1xor1y_1_ormore_measure
                    // A variation that matches no case leaves the switch without touching the
                    // response.
                    switch (chartVariationType)
                    {
                        case utils.Helper.ChartVariationType.Chart_Bar_1xor1y_1_ormore_measures:
                            // This variation is built entirely by the called method, which
                            // receives both axis lists as they stand along with the request,
                            // response and settings.
                            Chart_Bar_1xor1y_1_ormore_measures(dtoVisualUnit.XAxisList,
                                                                dtoVisualUnit.YAxisList,
                                                                clientDtoRequest,
                                                                clientDtoResponse,
                                                                responseRunVisualUnit,
                                                                chartVariationType,
                                                                chartSwitch,
                                                                chartSettings,
                                                                vuViewerType);
                            break;
                        #endregion

                        #region Chart_Bar_1xand1y_sameas_2x_or_2y
                        case utils.Helper.ChartVariationType.Chart_Bar_1xand1y_sameas_2x_or_2y:
                        case utils.Helper.ChartVariationType.Chart_Line_1xand1y_sameas_2x_or_2y:
                            // The called method receives the two dimension fields either split
                            // over its first two arguments or together in the first: one X and one
                            // Y field pass both lists, two X fields pass the X list with null, and
                            // any other layout passes the Y list with null. For example
                            // X=[Region], Y=[Year] gives (X, Y), while X=[Region, Year] gives (X,
                            // null).
                            if ((dtoVisualUnit.XAxisList.Count == 1) && (dtoVisualUnit.YAxisList.Count == 1))
                            {
                                Chart_Bar_1xand1y_sameas_2x_or_2y(dtoVisualUnit.XAxisList,
                                                                   dtoVisualUnit.YAxisList,
                                                                   clientDtoRequest,
                                                                   clientDtoResponse,
                                                                   responseRunVisualUnit,
                                                                   chartVariationType,
                                                                   chartSwitch,
                                                                   chartSettings,
                                                                   vuViewerType);
                            }
                            else if (dtoVisualUnit.XAxisList.Count == 2)
                            {
                                Chart_Bar_1xand1y_sameas_2x_or_2y(dtoVisualUnit.XAxisList,
                                                                   null,
                                                                   clientDtoRequest,
                                                                   clientDtoResponse,
                                                                   responseRunVisualUnit,
                                                                   chartVariationType,
                                                                   chartSwitch,
                                                                   chartSettings,
                                                                   vuViewerType);
                            }
                            else
                            {
                                Chart_Bar_1xand1y_sameas_2x_or_2y(dtoVisualUnit.YAxisList,
                                                                   null,
                                                                   clientDtoRequest,
                                                                   clientDtoResponse,
                                                                   responseRunVisualUnit,
                                                                   chartVariationType,
                                                                   chartSwitch,
                                                                   chartSettings,
                                                                   vuViewerType);
                            }
                            break;
                        #endregion

                        #region CHART_STACKEDBAR_1xand1y_sameas_2x_or_2y
                        case utils.Helper.ChartVariationType.Chart_StackedBar_1xand1y_sameas_2x_or_2y:
                        case utils.Helper.ChartVariationType.Chart_StackedLine_1xand1y_sameas_2x_or_2y:
                            // Stacked bar and stacked line variations are delegated whole to
                            // RunVisualUnitChart_StackedBar, which receives the same request and
                            // response objects.
                            RunVisualUnitChart_StackedBar(clientDtoRequest, 
                                                           clientDtoResponse,
                                                           responseRunVisualUnit,
                                                           chartVariationType, 
                                                           chartSwitch,
                                                           chartSettings,
                                                           vuViewerType);
                            break;
                        #endregion

                        #region CHART_PIE_1CATEGORY
                        // One-dimension variations: the single dimension becomes the category axis
                        // and each measure becomes one series of values aligned with those
                        // categories.
                        case hlhelper.ChartVariationType.Chart_Pie_1dim:
                        case hlhelper.ChartVariationType.Chart_Fever_1dim:
                        case hlhelper.ChartVariationType.Chart_Tree_1dim:
                        case hlhelper.ChartVariationType.Chart_Radial_1dim:
                        case hlhelper.ChartVariationType.Chart_Scatter_1dim:
                            // Reset variables
                            DTO_VisualUnitDetail measureDim = null;
                            string dimFieldName = string.Empty;

                            #region Set Dim1
                            // The dimension is taken from X when X holds exactly one field;
                            // otherwise the first Y field is used, so a layout with the dimension
                            // on Y works the same way.
                            if (dtoVisualUnit.XAxisList.Count == 1)
                            {
                                measureDim = dtoVisualUnit.XAxisList[0];
                            }
                            else
                            {
                                measureDim = dtoVisualUnit.YAxisList[0];
                            }
                            #endregion

                            // The binned field name is both the column name read from each row and
                            // the axis title shown to the client.
                            dimFieldName = GetBinnedFieldName(measureDim);
                            clientDtoResponse.chartData.xAxis.title = dimFieldName;

                            string dimData = string.Empty;
                            string formattedDimData = string.Empty;

                            #region Get DataType
                            // Data type precedence: the bin's type wins when a bin exists and its
                            // type is known; otherwise the type of the underlying metadata field
                            // is used. A field whose bin reports a known type is treated as that
                            // bin type even if the field itself is a date.
                            hlhelper.HLDataType dimDataType = hlhelper.HLDataType.DT_Unknown;

                            if (measureDim.MetaDataBin != null)
                            {
                                if (measureDim.MetaDataBin.DataType != hlhelper.HLDataType.DT_Unknown)
                                    dimDataType = measureDim.MetaDataBin.DataType;
                            }
                            if (dimDataType == hlhelper.HLDataType.DT_Unknown)
                                dimDataType = measureDim.MetaData.DataType;
                            #endregion

                            #region Get Measure Name
                            string measureName = string.Empty;

                            // Date and date-time dimensions pick the raw aggregated name of the
                            // first measure; every other type picks the dimension field name. This
                            // needs MeasureList to have at least one entry for date dimensions.
                            if ((measureDim.MetaData.DataType == hlhelper.HLDataType.DT_Date) ||
                                (measureDim.MetaData.DataType == hlhelper.HLDataType.DT_DateTime))
                                measureName = GetRawAggregratedMeasureName(dtoVisualUnit.MeasureList[0]);
                            else
                                measureName = dimFieldName;
                            #endregion

                            // SmartSortDataTable orders the rows for the chosen dimension and
                            // chart settings; an empty string is passed as the last argument where
                            // the two-dimension branch passes a row filter expression. The sorted
                            // table is disposed when this using block ends.
                            using (DataTable dataTable = SmartSortDataTable(visualUnitTable,
                                                                              dtoVisualUnit,
                                                                              measureDim,
                                                                              chartSettings,
                                                                              string.Empty))
                            {
                                // The counter starts at 1 and the loop stops once it reaches 900,
                                // so at most 899 rows become categories; the series loop below
                                // uses the same bound so every series has exactly as many points
                                // as there are categories.
                                int aggregatedSum = 1;
                                
                                foreach (DataRow dataRow in dataTable.Rows)
                                {
                                    if (aggregatedSum >= 900)
                                        break;

                                    // DBNull converts to an empty string, so null and empty cells
                                    // both become the label (unknown) rather than a blank
                                    // category.
                                    dimData = dataRow[dimFieldName].ToString();
                                    if (string.IsNullOrEmpty(dimData))
                                    {
                                        dimData = "(unknown)";
                                    }

                                    // Only the formatted value reaches the category list; the raw
                                    // value stays in dimData for the drill-through check further
                                    // down.
                                    formattedDimData = GetFormattedDimensionDataPoint(measureDim, null, dimData, null, false).value;
                                    clientDtoResponse.chartData.xAxis.category.Add(formattedDimData);

                                    aggregatedSum++;
                                }
                                // series numbers the measures from 1 in MeasureList order and
                                // forms the first half of each drill-through cellId.
                                int series = 1;

                                #region Get Series Data
                                foreach (DTO_VisualUnitDetail dtoVUDetail in dtoVisualUnit.MeasureList)
                                {
                                    // The raw aggregated measure name is the column name in the
                                    // data table, while the formatted measure name below is only
                                    // the label shown for the series.
                                    string measurAggregateFieldName = GetRawAggregratedMeasureName(dtoVUDetail);

                                    FoundationsResponse.ChartDataSeries chartDataSeries = new FoundationsResponse.ChartDataSeries();
                                    // measuretype passes the measure field's data type to the
                                    // client along with the series.
                                    chartDataSeries.name = RunVUHelper.GetFormattedMeasureName(dtoVUDetail);
                                    chartDataSeries.measuretype = dtoVUDetail.MetaData.DataType;

                                    #region Write Data
                                    // Reset for each measure so every series walks the same rows
                                    // from the top with the same 899-row bound as the category
                                    // loop, keeping point i aligned with category i.
                                    aggregatedSum = 1;

                                    foreach (DataRow dataRow in dataTable.Rows)
                                    {
                                        if (aggregatedSum >= 900)
                                            break;

                                        // The dimension value is read again for each row and each
                                        // measure because the drill-through record needs both the
                                        // formatted value and the raw value for CanDrillThru.
                                        dimData = dataRow[dimFieldName].ToString();
                                        if (string.IsNullOrEmpty(dimData))
                                        {
                                            dimData = "(unknown)";
                                        }

                                        formattedDimData = GetFormattedDimensionDataPoint(measureDim, null, dimData, null, false).value;
                                        // The column is looked up by name on each row but is the
                                        // same column each time; the cell text is converted with
                                        // ConvertToDouble and then passed through
                                        // GetChartMeasureDataPoint for this measure.
                                        DataColumn dataColumn = dataTable.Columns[measurAggregateFieldName];

                                        #region Record Data in Chart
                                        chartDataSeries.data.Add(GetChartMeasureDataPoint(dtoVUDetail,
                                                                                           hlhelper.ConvertToDouble(dataRow[dataColumn].ToString())));
                                        #endregion

                                        #region Prepare Drillthru components
                                        // One drill-through record is written for each chart
                                        // point, identifying the measure by its metadata id and
                                        // its visual unit detail id.
                                        FoundationsResponse.DrillThruDP drillThruRecord = new FoundationsResponse.DrillThruDP();
                                        drillThruRecord.meId = dtoVUDetail.MetaDataId;
                                        // cellId ties the record to its chart point as series_row,
                                        // both counted from 1: the third category of the second
                                        // measure gives 2_3.
                                        drillThruRecord.cellId = string.Format("{0}_{1}", series, aggregatedSum);
                                        drillThruRecord.vuDeId = dtoVUDetail.DetailId;
                                        
                                        FoundationsResponse.DrillThruDimDP dimDataPoint = new FoundationsResponse.DrillThruDimDP();
                                        dimDataPoint.mdId = measureDim.MetaDataId;
                                        // The dimension must carry a MetaDataBin at this point,
                                        // since its Id is read directly.
                                        dimDataPoint.mdBId = measureDim.MetaDataBin.Id;
                                        dimDataPoint.val = formattedDimData; // Sends the formatted value
                                        // CanDrillThru receives the raw value, not the formatted
                                        // one, together with the visual unit and the measure.
                                        dimDataPoint.drill = CanDrillThru(dtoVisualUnit, measureDim, dimData, dtoVUDetail);

                                        // Add Drill Thru
                                        drillThruRecord.dimDPs.Add(dimDataPoint);
                                        #endregion

                                        // Drill-through records for all series go into one flat
                                        // list on the response, in series order and then row
                                        // order.
                                        clientDtoResponse.drillThruDPList.Add(drillThruRecord);

                                        aggregatedSum++;
                                    }
                                    #endregion

                                    // The series is added only after all of its points are
                                    // written, so series appear in MeasureList order.
                                    clientDtoResponse.chartData.dataSeries.Add(chartDataSeries);
                                    series++;
                                }
                                #endregion

                                // totalRows reports the full sorted row count, not the number of
                                // categories shown; above 900 a message tells the client how many
                                // values were cut.
                                clientDtoResponse.totalRows = dataTable.Rows.Count;
                                if (clientDtoResponse.totalRows > 900)
                                {
                                    // The field name is HTML-encoded because the message places it
                                    // inside strong markup.
                                    clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed.",
                                                                                            900,
                                                                                            clientDtoResponse.totalRows,
                                                                                            WebUtility.HtmlEncode(dimFieldName));
                                }
                            }
                            break;
                        #endregion

                        #region CHART_PIE_2CATEGORY
                        // Two-dimension variations: one dimension becomes the category axis and
                        // the other the series dimension. Outside the dashboard viewer the series
                        // dimension also acts as a single-value filter with an extra totals entry;
                        // in the dashboard viewer every pair of values of the two dimensions is
                        // emitted as grouped columns.
                        case hlhelper.ChartVariationType.Chart_Pie_2dim:
                        case hlhelper.ChartVariationType.Chart_Fever_2dim:
                        case hlhelper.ChartVariationType.Chart_Tree_2dim:
                        case hlhelper.ChartVariationType.Chart_Radial_2dim:
                        case hlhelper.ChartVariationType.Chart_Scatter_2dim:
                            #region Reset variables
                            string dim1FieldName = string.Empty;
                            string dimFilterFieldNameNew = string.Empty;
                            string dim1Data = string.Empty;
                            string dim1DataFormatted = string.Empty;
                            #endregion

                            // Declared outside the try so the finally block can dispose whichever
                            // tables were created.
                            DataTable dimFilterTableSorted = null;
                            DataTable dataTableSorted = null;

                            bool scatterChart = false;
                            DataView dimFilterView = null;

                            #region Set Dimension Data
                            // The two dimensions are gathered from X then Y, with Union dropping
                            // duplicates; at least two entries must result, since indexes 0 and 1
                            // are read directly.
                            List<DTO_VisualUnitDetail> measureDimList = dtoVisualUnit.XAxisList;
                            if (dtoVisualUnit.YAxisList != null)
                                measureDimList = measureDimList == null ? dtoVisualUnit.YAxisList : measureDimList.Union(dtoVisualUnit.YAxisList).ToList();
                            DTO_VisualUnitDetail measureDim1 = measureDimList[0];
                            DTO_VisualUnitDetail measureDim2 = measureDimList[1];

                            // This view over the full result table gives the distinct values of
                            // each dimension here and, later, the sorted list of filter values.
                            dimFilterView = new DataView(visualUnitTable);
                            hlhelper.HLDataType measureDim1Datatype = measureDim1.MetaData.DataType;
                            hlhelper.HLDataType measureDim2Datatype = measureDim2.MetaData.DataType;

                            dim1FieldName = GetBinnedFieldName(measureDim1);
                            string dim2FieldName = GetBinnedFieldName(measureDim2);

                            // ToTable with distinct set to true keeps one row per distinct value
                            // of the named column; the row counts decide which dimension becomes
                            // the category when the client has not chosen.
                            DataTable dim1DistinctTable = dimFilterView.ToTable(true, new string[] { dim1FieldName });
                            DataTable dim2DistinctTable = dimFilterView.ToTable(true, new string[] { dim2FieldName });

                            // A CategoryMetaDataId other than -1 means the client has fixed which
                            // dimension is category and which is series; each is matched on both
                            // metadata id and bin id. If a lookup finds nothing, FirstOrDefault
                            // yields null and the list-order fallback after this block fills that
                            // dimension.
                            if (chartSwitch.CategoryMetaDataId != -1)
                            {
                                DTO_VisualUnitDetail dim1 = measureDimList.Where(dim => dim.MetaDataId == chartSwitch.CategoryMetaDataId &&
                                                                                            dim.MetaDataBin.Id == chartSwitch.CategoryMetaDataBinId)
                                                                           .FirstOrDefault();

                                DTO_VisualUnitDetail dim2 = measureDimList.Where(dim => dim.MetaDataId == chartSwitch.SeriesMetaDataId &&
                                                                                            dim.MetaDataBin.Id == chartSwitch.SeriesMetaDataBinId)
                                                                           .FirstOrDefault();
                                measureDim1 = dim1;
                                measureDim2 = dim2;
                            }
                            else
                            {
                                // If both or neither of the fields are strings then use the field with most distinct values as category
                                if (((measureDim1Datatype == hlhelper.HLDataType.DT_String) &&
                                     (measureDim2Datatype == hlhelper.HLDataType.DT_String)) ||
                                    ((measureDim1Datatype != hlhelper.HLDataType.DT_String) &&
                                     (measureDim2Datatype != hlhelper.HLDataType.DT_String)))
                                {
                                    // Example: a first dimension with 4 distinct values and a
                                    // second with 30 are swapped, so the 30-value field becomes
                                    // the category and the 4-value field becomes the series and
                                    // filter; equal counts keep the list order.
                                    if (dim1DistinctTable.Rows.Count < dim2DistinctTable.Rows.Count)
                                    {
                                        DTO_VisualUnitDetail temp = measureDim1;
                                        measureDim1 = measureDim2;
                                        measureDim2 = temp;
                                    }
                                }
                                else
                                    // Switch the dim so that the string field is used as category
                                    if (measureDim1Datatype != hlhelper.HLDataType.DT_String && measureDim2Datatype == hlhelper.HLDataType.DT_String)
                                {
                                    // Reached only when exactly one dimension is a string; a swap
                                    // is needed only when that string field is the second one,
                                    // otherwise it is already the category.
                                    DTO_VisualUnitDetail temp = measureDim1;
                                    measureDim1 = measureDim2;
                                    measureDim2 = temp;
                                }
                            }

                            // Any dimension the client choice did not match is restored from list
                            // order.
                            measureDim1 = measureDim1 == null ? measureDimList[0] : measureDim1;
                            measureDim2 = measureDim2 == null ? measureDimList[1] : measureDim2;

                            #region Update Response ChartSwitch
                            // Field names are computed again because the dimensions may have been
                            // swapped or replaced above.
                            dim1FieldName = GetBinnedFieldName(measureDim1);
                            dim2FieldName = GetBinnedFieldName(measureDim2);

                            // The final choice is echoed to the client so a later request can send
                            // it back as its chartSwitch; both filter ids are reported as -1 in
                            // this branch.
                            clientDtoResponse.chartSwitch.CategoryMetaDataId = measureDim1.MetaDataId;
                            clientDtoResponse.chartSwitch.CategoryMetaDataBinId = measureDim1.MetaDataBin.Id;
                            clientDtoResponse.chartSwitch.SeriesMetaDataId = measureDim2.MetaDataId;
                            clientDtoResponse.chartSwitch.SeriesMetaDataBinId = measureDim2.MetaDataBin.Id;
                            clientDtoResponse.chartSwitch.FilterMetaDataId = -1;
                            clientDtoResponse.chartSwitch.FilterMetaDataBinId = -1;
                            #endregion

                            #region Decide Filter Field
                            // The series dimension doubles as the filter field, so the filter list
                            // is built from its distinct values.
                            dimFilterFieldNameNew = dim2FieldName;

                            DTO_VisualUnitDetail dim2UsedForFilter = measureDim2;
                            #endregion

                            #endregion

                            List<string> dim2DistinctValueList = new List<string>();
                            List<string> dim2DistinctValueListFormatted = new List<string>();

                            #region Reset Variables
                            string dim2Value = string.Empty;
                            string dim2ValueFormatted = string.Empty;
                            string dim2ValueDefault = string.Empty;
                            string dim2ValueDefaultFormatted = string.Empty;
                            // filterCount is reused: first as a 1-based position in the filter
                            // loop to pick the first value as default, later as the category and
                            // point counter with the 899-row bound.
                            int filterCount = 1;
                            #endregion

                            try
                            {
                                // Set Measure to display
                                clientDtoResponse.chartData.yAxis.title = RunVUHelper.GetFormattedMeasureName(
                                                                                                dtoVisualUnit.MeasureList[0]
                                                                                                              );

                                // In the dashboard viewer the scatterChart path is taken for every
                                // two-dimension variation, not only scatter; it skips the filter,
                                // the filter HTML and the sorting, and reads the table as it came.
                                if (vuViewerType == hlhelper.VisualUnitViewerType.FoundationsDashboard)
                                {
                                    scatterChart = true;
                                }

                                if (!scatterChart)
                                {
                                    #region Handle Filter
                                    string selectedFilterValue = string.Empty;
                                    // Only the first filter of the request is read; with no
                                    // filters the selected value stays empty and the first sorted
                                    // value becomes the default.
                                    if (clientDtoRequest.chartFilter.Count() > 0)
                                    {
                                        selectedFilterValue = clientDtoRequest.chartFilter[0].filterValue;
                                    }

                                    // The distinct filter values are sorted ascending by the
                                    // filter column, so both the default first value and the order
                                    // of the filter list follow that sort.
                                    dimFilterTableSorted = SortDataTable(
                                                                        dimFilterView.ToTable(
                                                                                                true,
                                                                                                new string[] { dimFilterFieldNameNew}),
                                                                        string.Format(
                                                                                        "{0} ASC ",
                                                                                        dimFilterFieldNameNew)
                                                                            );

                                    #region Populate Filters
                                    foreach (DataRow dimFilterRow in dimFilterTableSorted.Rows)
                                    {
                                        // Raw value
                                        dim2Value = dimFilterRow[dimFilterFieldNameNew].ToString();

                                        // Null or empty filter values are listed as (unknown), and
                                        // that label is also the raw value a client sends back to
                                        // select them.
                                        if (string.IsNullOrEmpty(dim2Value))
                                        {
                                            dim2Value = "(unknown)";
                                        }

                                        // Decoded and/or formatted
                                        dim2ValueFormatted = GetFormattedDimensionDataPoint(dim2UsedForFilter, null, dim2Value, null, false).value;

                                        // Raw and formatted values are appended together so the
                                        // two lists keep the same order and length.
                                        dim2DistinctValueList.Add(dim2Value);
                                        dim2DistinctValueListFormatted.Add(dim2ValueFormatted);

                                        // When the request names a value, it becomes the default
                                        // only if it equals a raw value in the list or equals
                                        // totalDisplayString; a value matching neither leaves the
                                        // default empty.
                                        if (!string.IsNullOrEmpty(selectedFilterValue))
                                        {
                                            if (dim2Value == selectedFilterValue ||
                                                selectedFilterValue == totalDisplayString)
                                            {
                                                dim2ValueDefault = selectedFilterValue;
                                                dim2ValueDefaultFormatted = dim2ValueFormatted;
                                            }
                                        }
                                        else
                                        {
                                            // Without a requested value only the first row, at
                                            // filterCount 1, sets the default, which is the first
                                            // value in ascending order.
                                            if (filterCount == 1)
                                            {
                                                dim2ValueDefault = dim2Value;
                                                dim2ValueDefaultFormatted = dim2ValueFormatted;
                                            }
                                        }

                                        filterCount++;
                                    }

                                    #endregion

                                    #region Prepare Filter Definition
                                    // The filter definition returned to the client carries the raw
                                    // and formatted value lists in the same order, plus the
                                    // default in both forms.
                                    FoundationsResponse.ChartFilter resultFilter = new FoundationsResponse.ChartFilter();
                                    resultFilter.filterVUDetail = dim2UsedForFilter;
                                    resultFilter.rawValue = dim2ValueDefault;
                                    resultFilter.rawValueList = dim2DistinctValueList;
                                    resultFilter.displayValue = dim2ValueDefaultFormatted;
                                    resultFilter.displayValueList = dim2DistinctValueListFormatted;

                                    // Add in the collection
                                    clientDtoResponse.filterList.Add(resultFilter);
                                    #endregion

                                    #region Display Filter List
                                    // The filter list HTML is built here and returned in
                                    // filterListAsHtml; every inserted value is encoded.
                                    StringBuilder htmlText = new StringBuilder();
                                    htmlText.AppendFormat("<div class='filter-name'>Filter by {0}</div>",
                                                           WebUtility.HtmlEncode(resultFilter.filterVUDetail.MetaData.FieldName));

                                    // The list id includes the visual unit id, so lists of
                                    // different charts on one page get different ids.
                                    htmlText.AppendFormat("<ul id='vu_chart_filter_list_{0}' class='filter-list'>",
                                                           clientDtoRequest.visualUnitId);

                                    int filterValueCount = 0;

                                    #region Populate Filter HTML
                                    foreach (string filterValue in dim2DistinctValueList)
                                    {
                                        // Each item calls the client script with the visual unit
                                        // id, the filter field's metadata id and the raw value.
                                        // The raw value is JavaScript-string encoded first and
                                        // HTML-encoded second, because the browser HTML-decodes
                                        // the onclick attribute before running it as script; the
                                        // visible label is the formatted value at the same index,
                                        // which lines up because both lists were filled in one
                                        // loop.
                                        htmlText.AppendFormat("<li class='{0}' onclick=\"javascript:valtaToWorkspaceVU.filterVisualUnitChart(this, {1}, {2}, '{3}'); return false;\">{4}</li>",
                                                               filterValue == dim2ValueDefault ? "filter-list-item-active" : "filter-list-item",
                                                               clientDtoRequest.visualUnitId,
                                                               resultFilter.filterVUDetail.MetaDataId,
                                                               WebUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(filterValue)),
                                                               WebUtility.HtmlEncode(dim2DistinctValueListFormatted[filterValueCount]));

                                        filterValueCount++;
                                    }

                                    // An extra entry for totalDisplayString follows the distinct
                                    // values; choosing it makes the data step below call
                                    // AggregateDataTableMultipleMeasures over all filter values
                                    // instead of selecting one.
                                    htmlText.AppendFormat("<li class='{0}' onclick=\"javascript:valtaToWorkspaceVU.filterVisualUnitChart(this, {1}, {2}, '{3}'); return false;\">{4}</li>",
                                                           dim2ValueDefault == totalDisplayString ? "filter-list-item-active" : "filter-list-item",
                                                           clientDtoRequest.visualUnitId,
                                                           resultFilter.filterVUDetail.MetaDataId,
                                                           WebUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(totalDisplayString)),
                                                           WebUtility.HtmlEncode(totalDisplayString));
                                    #endregion

                                    htmlText.AppendFormat("</ul>");

                                    clientDtoResponse.filterListAsHtml = htmlText.ToString();
                                    #endregion

                                    #region Get Data Type
                                    // Same precedence as in the one-dimension branch: a known bin
                                    // type wins, otherwise the metadata field type.
                                    hlhelper.HLDataType dim1DataType = hlhelper.HLDataType.DT_Unknown;

                                    if (measureDim1.MetaDataBin != null)
                                    {
                                        if (measureDim1.MetaDataBin.DataType != hlhelper.HLDataType.DT_Unknown)
                                            dim1DataType = measureDim1.MetaDataBin.DataType;
                                    }
                                    if (dim1DataType == hlhelper.HLDataType.DT_Unknown)
                                        dim1DataType = measureDim1.MetaData.DataType;
                                    #endregion

                                    #region Sort Measure Data
                                    // Starts as the full table; each sort order below replaces it
                                    // with a table restricted to the default filter value, or with
                                    // the result of AggregateDataTableMultipleMeasures when the
                                    // totals entry is the default.
                                    dataTableSorted = visualUnitTable;
                                    var measureRField = RunVUHelper.GetFormattedMeasureName(dtoVisualUnit.MeasureList[0]);
                                    // measureRField, the formatted name of the first measure, is
                                    // the first sort key; outerR, the category field name, is the
                                    // second.
                                    var outerR = dim1FieldName;
                                    
                                    switch (chartSettings.ChartSortOrder)
                                    {
                                        case hlhelper.SortOrder.AscendingOnCategoryName:
                                            // For a single filter value the table is sorted by
                                            // measureRField ascending, then by the category field
                                            // in the order GetSortOrder returns, and limited by a
                                            // row filter on the bracketed filter field with the
                                            // clause from GetSelectFilterClause. For the totals
                                            // entry AggregateDataTableMultipleMeasures is given
                                            // the table, all distinct filter values, the measures,
                                            // the category and filter field names and the chart's
                                            // sort order.
                                            if (dim2ValueDefault != totalDisplayString)
                                                dataTableSorted = SortDataTable(visualUnitTable,
                                                                                 string.Format(
                                                                                                "{0} {1}, {2} {3}", 
                                                                                                measureRField, 
                                                                                                " ASC ", 
                                                                                                outerR, 
                                                                                                GetSortOrder(hlhelper.SortOrderViewType.Category, 
                                                                                                             measureDim2, 
                                                                                                             hlhelper.HLDataType.DT_String, 
                                                                                                             null)),
                                                                                 string.Format(
                                                                                                "[{0}] {1}", 
                                                                                                dimFilterFieldNameNew, 
                                                                                                GetSelectFilterClause(dim2ValueDefault)));
                                            else
                                                dataTableSorted = AggregateDataTableMultipleMeasures(visualUnitTable,
                                                                                                      dim2DistinctValueList,
                                                                                                      dtoVisualUnit.MeasureList,
                                                                                                      dim1FieldName,
                                                                                                      dimFilterFieldNameNew,
                                                                                                      chartSettings.ChartSortOrder);
                                            break;
                                        case hlhelper.SortOrder.DescendingOnCategoryName:
                                            // Same as the ascending case except that the first
                                            // sort key is descending.
                                            if (dim2ValueDefault != totalDisplayString)
                                                dataTableSorted = SortDataTable(visualUnitTable,
                                                                                 string.Format(
                                                                                                "{0} {1}, {2} {3}", 
                                                                                                measureRField, 
                                                                                                " DESC ", 
                                                                                                outerR, 
                                                                                                GetSortOrder(hlhelper.SortOrderViewType.Category, 
                                                                                                             measureDim2, 
                                                                                                             hlhelper.HLDataType.DT_String, 
                                                                                                             null)),
                                                                                 string.Format(
                                                                                                "[{0}] {1}", 
                                                                                                dimFilterFieldNameNew, 
                                                                                                GetSelectFilterClause(dim2ValueDefault)));
                                            else
                                                dataTableSorted = AggregateDataTableMultipleMeasures(visualUnitTable,
                                                                                                      dim2DistinctValueList,
                                                                                                      dtoVisualUnit.MeasureList,
                                                                                                      dim1FieldName,
                                                                                                      dimFilterFieldNameNew,
                                                                                                      chartSettings.ChartSortOrder);
                                            break;
                                        default:
                                            // Any other sort order limits the rows to the default
                                            // filter value and lets SmartSortDataTable order them
                                            // for the category dimension; for the totals entry the
                                            // aggregate is requested in ascending measure-value
                                            // order.
                                            if (dim2ValueDefault != totalDisplayString)
                                            {
                                                dataTableSorted = SmartSortDataTable(visualUnitTable,
                                                                                      dtoVisualUnit,
                                                                                      measureDim1,
                                                                                      chartSettings,
                                                                                      string.Format(
                                                                                                        "[{0}] {1}",
                                                                                                        dimFilterFieldNameNew,
                                                                                                        GetSelectFilterClause(dim2ValueDefault)));
                                            }
                                            else
                                            {
                                                dataTableSorted = AggregateDataTableMultipleMeasures(visualUnitTable,
                                                                                                      dim2DistinctValueList,
                                                                                                      dtoVisualUnit.MeasureList,
                                                                                                      dim1FieldName,
                                                                                                      dimFilterFieldNameNew,
                                                                                                      hlhelper.SortOrder.AscendingOnMeasureValue);
                                            }
                                            break;
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // The dashboard path reads the full result table, so all
                                    // filter values are present at once.
                                    dataTableSorted = visualUnitTable;
                                }
                                #endregion

                                #region Reset Variables
                                dim1Data = string.Empty;
                                dim1DataFormatted = string.Empty;
                                #endregion

                                // The category axis is titled with the binned field name of the
                                // category dimension.
                                clientDtoResponse.chartData.xAxis.title = dim1FieldName;

                                // Anonymous types compare by value, so Distinct keeps one entry
                                // per distinct category string, in the order first seen in the
                                // table; these entries drive the dashboard grid.
                                var distinctFilterRows = dataTableSorted.AsEnumerable()
                                                                         .Select(dimg => new { col = dimg[dim1FieldName].ToString() })
                                                                         .Distinct()
                                                                         .ToList();

                                int distinctFilterCount = dataTableSorted.AsEnumerable().Count();

                                // Distinct values of the filter field in the order first seen; in
                                // the dashboard path each one becomes a column group and, after
                                // reordering, a series of its own.
                                var distinctRowsX = dataTableSorted.AsEnumerable()
                                                             .Select(dimg => new { col = dimg[dimFilterFieldNameNew].ToString() })
                                                             .Distinct()
                                                             .ToList();

                                #region Get Dim 1 Records for categories
                                filterCount = 1;

                                // The dashboard path lists each distinct category once, while the
                                // filtered path lists one category per row of the table; either
                                // way the counter stops the loop at 899 entries.
                                if (scatterChart)
                                {
                                    foreach (var dataRow in distinctFilterRows)
                                    {
                                        if (filterCount >= 900)
                                            break;

                                        // Raw
                                        dim1Data = dataRow.col;
                                        if (string.IsNullOrEmpty(dim1Data))
                                        {
                                            dim1Data = "(unknown)";
                                        }

                                        dim1DataFormatted = GetFormattedDimensionDataPoint(measureDim1, dim1FieldName, dim1Data, null, false).value; // Specify dimFieldName to decode
                                        clientDtoResponse.chartData.xAxis.category.Add(dim1DataFormatted);

                                        filterCount++;
                                    }
                                }
                                else
                                {
                                    // The filtered path follows the table row by row, so a
                                    // category value repeated in the table is repeated on the
                                    // axis.
                                    foreach (DataRow dataRow in dataTableSorted.Rows)
                                    {
                                        if (filterCount >= 900)
                                            break;

                                        // Raw
                                        dim1Data = dataRow[dim1FieldName].ToString();
                                        if (string.IsNullOrEmpty(dim1Data))
                                        {
                                            dim1Data = "(unknown)";
                                        }

                                        dim1DataFormatted = GetFormattedDimensionDataPoint(measureDim1, null, dim1Data, null, false).value;
                                        clientDtoResponse.chartData.xAxis.category.Add(dim1DataFormatted);

                                        filterCount++;
                                    }
                                }
                                #endregion

                                #region Get Series Data
                                // Series are counted from 1 and advance only for measures that
                                // produce a series.
                                int series = 1;
                                foreach (DTO_VisualUnitDetail dtoVUDetail in dtoVisualUnit.MeasureList)
                                {
                                    string measureAggregateFieldName = GetRawAggregratedMeasureName(dtoVUDetail);

                                    FoundationsResponse.ChartDataSeries chartDataSeries = new FoundationsResponse.ChartDataSeries();
                                    chartDataSeries.name = RunVUHelper.GetFormattedMeasureName(dtoVUDetail);
                                    // With the totals entry selected, only measures aggregated by
                                    // SUM, COUNT or DISTINCTCOUNT produce a series; other measures
                                    // are skipped before any data is written, so they appear
                                    // neither in the series list nor in the drill-through records.
                                    if (dim2ValueDefault == totalDisplayString && !(
                                        dtoVUDetail.AggregateFunction == hlhelper.HLAggregateFunction.AGG_SUM || 
                                        dtoVUDetail.AggregateFunction == hlhelper.HLAggregateFunction.AGG_COUNT|| 
                                        dtoVUDetail.AggregateFunction == hlhelper.HLAggregateFunction.AGG_DISTINCTCOUNT
                                        )
                                    )
                                    {
                                        continue;
                                    }
                                    chartDataSeries.measuretype = dtoVUDetail.MetaData.DataType;

                                    #region Write Data
                                    filterCount = 1;

                                    // The dashboard path writes a complete grid: for each distinct
                                    // category, up to 899, and each distinct filter value one
                                    // ColumnGroup, holding the first matching row's value or 0
                                    // when the pair has no row. The fixed count of entries per
                                    // category is what lets the reordering step below split the
                                    // grid into series.
                                    if (scatterChart)
                                    {
                                        // The measure column is looked up once per series here,
                                        // before the grid loops.
                                        DataColumn dataColumn = dataTableSorted.Columns[measureAggregateFieldName];
                                        foreach (var dataRowX in distinctFilterRows)
                                        {
                                            if (filterCount >= 900)
                                                break;

                                            foreach (var dataRowS in distinctRowsX)
                                            {
                                                // Builds a row filter matching one category value
                                                // and one filter value on their bracketed field
                                                // names, with clauses from GetSelectFilterClause.
                                                string aggregateTableSelect = string.Format("[{0}] {1} AND [{2}] {3}",
                                                                                             dim1FieldName,
                                                                                             GetSelectFilterClause(dataRowX.col),
                                                                                             dimFilterFieldNameNew,
                                                                                             GetSelectFilterClause(dataRowS.col));

                                                // DataTable.Select scans the table for every
                                                // category and filter value pair, so the work grows
                                                // with categories times filter values times rows.
                                                DataRow[] resultRecord = dataTableSorted.Select(aggregateTableSelect);

                                                if (resultRecord.Count() > 0)
                                                {
                                                    double y_value = GetChartMeasureDataPoint(dtoVUDetail, 
                                                                                               hlhelper.ConvertToDouble(resultRecord[0][dataColumn].ToString()));

                                                    chartDataSeries.dataColGrp.Add(new FoundationsResponse.ColumnGroup()
                                                    {
                                                        val = y_value,
                                                        stack = dataRowS.col
                                                    });
                                                }
                                                else
                                                {
                                                    chartDataSeries.dataColGrp.Add(new FoundationsResponse.ColumnGroup()
                                                    {
                                                        val = 0d,
                                                        stack = dataRowS.col
                                                    });
                                                }
                                            }
                                            filterCount++;
                                        }
                                    }
                                    else
                                    {
                                        // The filtered path writes one point per table row with
                                        // the same 899-row bound as the category loop, keeping
                                        // points aligned with categories.
                                        foreach (DataRow dataRow in dataTableSorted.Rows)
                                        {
                                            if (filterCount >= 900)
                                                break;

                                            // Raw
                                            dim1Data = dataRow[dim1FieldName].ToString();
                                            if (string.IsNullOrEmpty(dim1Data))
                                            {
                                                dim1Data = "(unknown)";
                                            }

                                            // Decoded and/or formatted
                                            dim1DataFormatted = GetFormattedDimensionDataPoint(measureDim1, null, dim1Data, null, false).value;

                                            DataColumn dataColumn = dataTableSorted.Columns[measureAggregateFieldName];
                                                                                       
                                            double dataPointValue = GetChartMeasureDataPoint(dtoVUDetail,
                                                                                              hlhelper.ConvertToDouble(dataRow[dataColumn].ToString()));

                                            #region Record Data in Chart
                                            chartDataSeries.data.Add(dataPointValue);
                                            #endregion

                                            #region Prepare Drillthru components
                                            FoundationsResponse.DrillThruDP drillThruRecord = new FoundationsResponse.DrillThruDP();
                                            drillThruRecord.meId = dtoVUDetail.MetaDataId;
                                            // cellId follows the same series_row pattern as the
                                            // one-dimension branch, numbered by emitted series and
                                            // row position.
                                            drillThruRecord.cellId = string.Format("{0}_{1}", series, filterCount);
                                            drillThruRecord.vuDeId = dtoVUDetail.DetailId;
                                            
                                            // Each point carries two drill-through dimensions: the
                                            // category with its formatted value, and the filter
                                            // dimension with the raw default value.
                                            FoundationsResponse.DrillThruDimDP dimCategory = new FoundationsResponse.DrillThruDimDP();
                                            dimCategory.mdId = measureDim1.MetaDataId;
                                            dimCategory.mdBId = measureDim1.MetaDataBin.Id;
                                            dimCategory.val = dim1DataFormatted; // Sends the formatted value
                                            dimCategory.drill = CanDrillThru(dtoVisualUnit, measureDim1, dim1Data, dtoVUDetail);
                                            
                                            FoundationsResponse.DrillThruDimDP dimFilter = new FoundationsResponse.DrillThruDimDP();
                                            dimFilter.mdId = dim2UsedForFilter.MetaDataId;
                                            dimFilter.mdBId = dim2UsedForFilter.MetaDataBin.Id;
                                            dimFilter.val = dim2ValueDefault; // Sends the filtered value
                                            dimFilter.drill = CanDrillThru(dtoVisualUnit, dim2UsedForFilter, dim2Value, dtoVUDetail);

                                            // Add Drill Thru variations
                                            drillThruRecord.dimDPs.Add(dimCategory);
                                            drillThruRecord.dimDPs.Add(dimFilter);
                                            #endregion

                                            // Records accumulate in the same flat list as in the
                                            // one-dimension branch, measure by measure.
                                            clientDtoResponse.drillThruDPList.Add(drillThruRecord);

                                            filterCount++;
                                        }
                                    }
                                    #endregion

                                    clientDtoResponse.chartData.dataSeries.Add(chartDataSeries);
                                    series++;
                                }
                                #endregion

                                #region Sort Data
                                // The dashboard grid is reordered: the first series is removed and
                                // rebuilt as one series per distinct filter value, named after
                                // that value and placed ahead of any remaining measure series.
                                // Entries sit at index category × seriesCount + filter index, so
                                // stepping by seriesCount from a start index collects one filter
                                // value across all categories.
                                if (scatterChart)
                                {
                                    var dataSeries = new FoundationsResponse.ChartDataSeries();
                                    dataSeries = clientDtoResponse.chartData.dataSeries.ElementAt(0);
                                    // Removing the first series before inserting the rebuilt ones
                                    // keeps the grid data from appearing twice.
                                    clientDtoResponse.chartData.dataSeries.RemoveAt(0);
                                    var seriesCount = distinctRowsX.Count();
                                    var dataCount = dataSeries.dataColGrp.Count() / seriesCount;
                                    for (int i = 1; i <= seriesCount; i++)
                                    {
                                        FoundationsResponse.ChartDataSeries orderedList = new FoundationsResponse.ChartDataSeries();
                                        // Example: categories A and B with filter values p, q, r
                                        // give entries Ap Aq Ar Bp Bq Br and seriesCount 3. i=1
                                        // starts at 2 and takes Ar, Br; i=2 takes Aq, Bq; i=3
                                        // takes Ap, Bp. Each is inserted at position 0, so the
                                        // final order is p, q, r.
                                        for (int j = seriesCount - i; j <= (dataSeries.dataColGrp.Count() - 1); j += seriesCount)
                                        {
                                            orderedList.name = dataSeries.dataColGrp[j].stack;
                                            orderedList.measuretype = dataSeries.measuretype;
                                            orderedList.dataColGrp.Add(dataSeries.dataColGrp[j]);
                                        }
                                        clientDtoResponse.chartData.dataSeries.Insert(0, orderedList);
                                    }
                                }

                                #endregion

                                // totalRows is the row count of the table the chart was read from,
                                // which after filtering or aggregation can differ from the row
                                // count of the full result.
                                clientDtoResponse.totalRows = dataTableSorted.Rows.Count;
                                if (clientDtoResponse.totalRows > 900)
                                {
                                    // Same capped-categories message as in the one-dimension
                                    // branch, naming the category field.
                                    clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed.",
                                                                                            900,
                                                                                            clientDtoResponse.totalRows,
                                                                                            WebUtility.HtmlEncode(dim1FieldName));
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            finally
                            {
                                // The finally block disposes the tables, the view and the whole
                                // result data set whether the branch completes or throws; this
                                // runs while still inside the using block of the first table.
                                if (dataTableSorted != null)
                                    dataTableSorted.Dispose();
                                if (dim1DistinctTable != null)
                                    dim1DistinctTable.Dispose();
                                if (dim2DistinctTable != null)
                                    dim2DistinctTable.Dispose();
                                if (dimFilterView != null)
                                    dimFilterView.Dispose();
                                if (responseDS != null)
                                    responseDS.Dispose();
                            }
                            break;
                        #endregion
                    }
                }
            }


            // Checked after the switch, so series added by the delegated methods also turn the
            // chart on; when nothing was added the flag is left as it was.
            if (clientDtoResponse.chartData.dataSeries.Count > 0)
            {
                clientDtoResponse.displayChart = true;
            }

            return true;
        }
        #endregion
    }
}
