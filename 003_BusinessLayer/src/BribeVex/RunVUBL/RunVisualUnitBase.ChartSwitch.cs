/*
 * Renders the chart-switch controls for a visual unit and builds the chart data for a bar chart
 * that has two dimensions and one measure. BuildChartSwitchContent appends one HTML table row for
 * a dimension detail. In that row, the x-axis, series and optional filter buttons are each marked
 * current, disabled or clickable from the DTO_ChartSwitch and the viewer type.
 * IsChartSwitchFilterAllowed decides whether the filter button appears at all.
 * Chart_Bar_1xand1y_sameas_2x_or_2y reads the first result table of a run and decides which
 * dimension is the category axis and which is the series. It records that choice in the response's
 * chartSwitch, then fills the categories, the series, the drill-through cells and a row-count
 * message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// Each button takes one of three states. "switch-item-current" has no id or handler.
        /// "switch-item-disabled" has no handler. "switch-item-allowed" has an id
        /// "{prefix}_{vuId}_{metaDataId}_{binId}_{role}" and an onclick that passes isParams in
        /// lower case. vuDetail.MetaData and vuDetail.MetaDataBin are dereferenced, so both must be
        /// non-null; the builder is only appended to.
        /// </summary>
        private static void BuildChartSwitchContent(ref System.Text.StringBuilder switchContentBuilder, bool isParams,
            DTO_VisualUnit dtoVisualUnit, int visualUnitId, DTO_ChartSwitch chartSwitch,
            VisualUnitViewerType viewerType, DTO_VisualUnitDetail vuDetail)
        {
            // The prefix starts each button id, e.g. "vu_switch_item_12_40_7_category" for visual
            // unit 12, metadata 40, bin 7.
            var switchItemClassText = isParams ? "vu_switch_params_item" : "vu_switch_item";
            // Only the label changes for the drop-down filter list viewer; the id role written for
            // that button stays "filter".
            string filterText = viewerType == VisualUnitViewerType.FilterListDropDown ? "group" : "filter";

            bool isFilterAllowed = IsChartSwitchFilterAllowed(dtoVisualUnit, viewerType);

            // A null or empty bin name stays as it is, so string.Format writes nothing after the
            // field name; otherwise the encoded name is wrapped in parentheses.
            string binNameText = vuDetail.MetaDataBin.Name;
            if (!String.IsNullOrEmpty(binNameText))
            {
                binNameText = string.Format("<div class='vu-chart-switch-bin-name'>({0})</div>", WebUtility.HtmlEncode(binNameText));
            }

            switchContentBuilder.Append("<tr>");
            switchContentBuilder.AppendFormat("<td class='vu-chart-switch-name'>{0} {1}</td>", WebUtility.HtmlEncode(vuDetail.MetaData.FieldName), binNameText);
            switchContentBuilder.Append("<td class='vu-chart-switch-data'>");

            switchContentBuilder.Append("<ul class='vu-chart-switch-list'>");

            // x-axis button
            if (chartSwitch != null &&
                chartSwitch.CategoryMetaDataId == vuDetail.MetaDataId &&
                chartSwitch.CategoryMetaDataBinId == vuDetail.MetaDataBin.Id)
            {
                // This branch runs when the switch names this detail as category by both metadata
                // id and bin id. Horizontal bar charts always get a disabled button; other viewers
                // choose by DisplayOrder.
                if (viewerType == VisualUnitViewerType.BarChartHorizontal)
                {
                    switchContentBuilder.Append("<li class='switch-item switch-item-disabled'>x-axis</li>");
                }
                else
                {
                    if (vuDetail.DisplayOrder != 1)
                    {
                        switchContentBuilder.Append("<li class='switch-item switch-item-current'>x-axis</li>");
                    }
                    else
                    {
                        // With DisplayOrder 1, the matched category still renders as a clickable
                        // button with role "category".
                        switchContentBuilder.AppendFormat(
                            "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-allowed' onclick=\"javascript:valtaToWorkspaceVU.runChartSwitchDimension(this, {5});\">x-axis</li>",
                            switchItemClassText,
                            visualUnitId,
                            vuDetail.MetaDataId,
                            vuDetail.MetaDataBin.Id,
                            "category",
                            isParams.ToString().ToLower());
                    }
                }
            }
            else
            {
                // show x_axis button
                if (viewerType == VisualUnitViewerType.BarChartHorizontal)
                {
                    // Not the current category: horizontal bar charts keep the id but get no
                    // onclick, so the button cannot trigger a switch.
                    switchContentBuilder.AppendFormat(
                        "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-disabled' >x-axis</li>",
                        switchItemClassText,
                        visualUnitId,
                        vuDetail.MetaDataId,
                        vuDetail.MetaDataBin.Id,
                        "category");
                }
                else if (viewerType == VisualUnitViewerType.CombinationChart && vuDetail.DisplayOrder == 0)
                {
                    // In this branch, a combination chart marks its DisplayOrder 0 detail as the
                    // current x-axis without consulting the switch.
                    switchContentBuilder.Append("<li class='switch-item switch-item-current'>x-axis</li>");
                }
                else
                {
                    // Every other case is a clickable button with role "category".
                    switchContentBuilder.AppendFormat(
                        "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-allowed' onclick=\"javascript:valtaToWorkspaceVU.runChartSwitchDimension(this, {5});\">x-axis</li>",
                        switchItemClassText,
                        visualUnitId,
                        vuDetail.MetaDataId,
                        vuDetail.MetaDataBin.Id,
                        "category",
                        isParams.ToString().ToLower());
                }
            }

            // series button
            if (chartSwitch != null &&
                chartSwitch.SeriesMetaDataId == vuDetail.MetaDataId &&
                chartSwitch.SeriesMetaDataBinId == vuDetail.MetaDataBin.Id &&
                viewerType != VisualUnitViewerType.CombinationChart)
            {
                // Combination charts are excluded from the match, so they always reach the else
                // branch, where their button reads y-axis.
                if (viewerType == VisualUnitViewerType.BarChartHorizontal)
                {
                    switchContentBuilder.Append("<li class='switch-item switch-item-disabled'>series</li>");
                }
                else
                {
                    switchContentBuilder.Append("<li class='switch-item switch-item-current'>series</li>");
                }
            }
            else
            {
                // show series button
                if (viewerType == VisualUnitViewerType.BarChartHorizontal)
                {
                    // Horizontal bar charts get a disabled series button that still carries an id
                    // with role "series".
                    switchContentBuilder.AppendFormat(
                        "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-disabled' >series</li>",
                        switchItemClassText,
                        visualUnitId,
                        vuDetail.MetaDataId,
                        vuDetail.MetaDataBin.Id,
                        "series");
                }
                else if (viewerType == VisualUnitViewerType.CombinationChart)
                {
                    // For a combination chart, DisplayOrder decides the roles: DisplayOrder 0
                    // shows x-axis current and y-axis clickable, and DisplayOrder 1 shows x-axis
                    // clickable and y-axis current. The clickable y-axis uses role "series".
                    if (vuDetail.DisplayOrder == 1)
                    {
                        // this is y-axis
                        switchContentBuilder.Append("<li class='switch-item switch-item-current'>y-axis</li>");
                    }
                    else
                    {
                        switchContentBuilder.AppendFormat(
                            "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-allowed' onclick=\"javascript:valtaToWorkspaceVU.runChartSwitchDimension(this, {5});\">y-axis</li>",
                            switchItemClassText,
                            visualUnitId,
                            vuDetail.MetaDataId,
                            vuDetail.MetaDataBin.Id,
                            "series",
                            isParams.ToString().ToLower());
                    }
                }
                else
                {
                    // Non-combination, non-horizontal viewers get a clickable series button.
                    switchContentBuilder.AppendFormat(
                        "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-allowed' onclick=\"javascript:valtaToWorkspaceVU.runChartSwitchDimension(this, {5});\">series</li>",
                        switchItemClassText,
                        visualUnitId,
                        vuDetail.MetaDataId,
                        vuDetail.MetaDataBin.Id,
                        "series",
                        isParams.ToString().ToLower());
                }
            }

            // filter button
            if (isFilterAllowed)
            {
                // Reached only when IsChartSwitchFilterAllowed is true, which never happens for
                // combination charts. A detail that matches the switch's filter renders as current
                // for every viewer type.
                if (chartSwitch != null &&
                    chartSwitch.FilterMetaDataId == vuDetail.MetaDataId &&
                    chartSwitch.FilterMetaDataBinId == vuDetail.MetaDataBin.Id)
                {
                    if (viewerType == VisualUnitViewerType.BarChartHorizontal)
                    {
                        switchContentBuilder.AppendFormat("<li class='switch-item switch-item-current'>{0}</li>", filterText);
                    }
                    else
                    {
                        switchContentBuilder.AppendFormat("<li class='switch-item switch-item-current'>{0}</li>", filterText);
                    }
                }
                else
                {
                    if (viewerType == VisualUnitViewerType.BarChartHorizontal)
                    {
                        // The disabled filter button keeps role "filter" in its id while its label
                        // is filterText.
                        switchContentBuilder.AppendFormat(
                            "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-disabled' >{5}</li>",
                            switchItemClassText,
                            visualUnitId,
                            vuDetail.MetaDataId,
                            vuDetail.MetaDataBin.Id,
                            "filter",
                            filterText);
                    }
                    else
                    {
                        // Argument 5 is the isParams flag for the handler and argument 6 is the
                        // visible label.
                        switchContentBuilder.AppendFormat(
                            "<li id='{0}_{1}_{2}_{3}_{4}' class='switch-item switch-item-allowed' onclick=\"javascript:valtaToWorkspaceVU.runChartSwitchDimension(this, {5});\">{6}</li>",
                            switchItemClassText,
                            visualUnitId,
                            vuDetail.MetaDataId,
                            vuDetail.MetaDataBin.Id,
                            "filter",
                            isParams.ToString().ToLower(),
                            filterText);
                    }
                }
            }

            // Closes the list, adds an empty span, then closes the cell and the row opened at the
            // top.
            switchContentBuilder.Append("</ul>");
            switchContentBuilder.Append("<span class='2'></span>");
            switchContentBuilder.Append("</td>");
            switchContentBuilder.Append("</tr>");
        }

        /// <summary>
        /// The filter button needs exactly three dimensions split one and two across the axes.
        /// X=1,Y=2 and X=2,Y=1 give true, while X=1,Y=1 and X=2,Y=2 give false. Both lists are
        /// read, so they must be non-null.
        /// </summary>
        protected static bool IsChartSwitchFilterAllowed(DTO_VisualUnit dtoVisualUnit, VisualUnitViewerType viewerType)
        {
            if (viewerType == VisualUnitViewerType.CombinationChart)
            {
                return false;
            }
            else if ((dtoVisualUnit.XAxisList.Count == 1 && dtoVisualUnit.YAxisList.Count == 2) ||
                     (dtoVisualUnit.XAxisList.Count == 2 && dtoVisualUnit.YAxisList.Count == 1))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The method writes into clientDtoResponse in order: swap decision, switch roles, titles,
        /// categories, one series per distinct second-dimension value, a drill cell per point,
        /// optional summary series, and a count message. chartSwitch and chartSettings are
        /// dereferenced, so both must be non-null. Every path that finishes returns true.
        /// </summary>
        protected static bool Chart_Bar_1xand1y_sameas_2x_or_2y(List<DTO_VisualUnitDetail> dtoVUDetail_xList,
            List<DTO_VisualUnitDetail> dtoVUDetail_yList, Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest,
            Utils.FoundationsResponse.RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit,
            ChartVariationType chartVariationType, DTO_ChartSwitch chartSwitch, DTO_ChartSettings chartSettings,
            VisualUnitViewerType vuViewerType)
        {
            // Only Tables[0] of the run's DataSet is used.
            DataSet _resultSet = responseRunVisualUnit.VisualUnitData;
            DTO_VisualUnit dtoVisualUnit = responseRunVisualUnit.VisualUnit;
            DataTable _sqlResultDataTable = _resultSet.Tables[0];

            DTO_VisualUnitDetail dtoVUDetail_dim2 = null;
            // The first x detail is always dim1. dim2 is y[0] when a y list is given, even if x
            // has two entries. Without a y list, dim2 is x[1] when x holds two entries.
            DTO_VisualUnitDetail dtoVUDetail_dim1 = dtoVUDetail_xList[0];
            if (dtoVUDetail_yList == null)
            {
                if (dtoVUDetail_xList.Count == 2)
                    dtoVUDetail_dim2 = dtoVUDetail_xList[1];
                else
                    dtoVUDetail_dim2 = null;
            }
            else
            {
                dtoVUDetail_dim2 = dtoVUDetail_yList[0];
            }

            // Only the first measure is charted.
            DTO_VisualUnitDetail dtoVUDetail_measure = dtoVisualUnit.MeasureList[0];

            // These names are the result-table columns for each dimension, used for distinct
            // values, grouping and row filters below.
            String dim1FieldName = GetBinnedFieldName(dtoVUDetail_dim1);
            string dim2FieldName = GetBinnedFieldName(dtoVUDetail_dim2);
            string meaFieldDesc = GetRawAggregratedMeasureName(dtoVUDetail_measure);

            // dimension(s)
            string dim1Value = string.Empty;
            string dim2Value = string.Empty;
            string dimValue_data = string.Empty;     // value to return in results

            string dim1drillValue = string.Empty;
            string dim2drillValue = string.Empty;
            string foundRowValue = string.Empty;

            HLDataType dim1HLDataType = dtoVUDetail_dim1.MetaData.DataType;
            HLDataType dim2HLDataType = dtoVUDetail_dim2.MetaData.DataType;

            // get unique sets for x and y axes to determine which axis to omit
            DataView dv = new DataView(_sqlResultDataTable);
            // ToTable(true, column) yields one row per distinct value, so Rows.Count is the
            // distinct count, e.g. 12 months against 3 regions.
            DataTable xAxisDT = dv.ToTable(true, dim1FieldName);
            DataTable yAxisDT = dv.ToTable(true, dim2FieldName);

            // determine which axis (x or y) is more appropriate to omit
            bool swapAxes = false;
            // Precedence: an explicit category from the switch wins; -1 means none was chosen.
            // Without one, two dates or two non-dates are decided by distinct counts. When exactly
            // one is a date, the date becomes the category: no swap if dim1 is the date, swap if
            // dim2 is. With an explicit category, both lists are searched for a detail with that
            // metadata id and bin id. If none matches, no swap happens.
            if (chartSwitch.CategoryMetaDataId != -1)
            {
                // the x-axis dimension has been chosen through the chart switch
                var categoryDims = dtoVUDetail_xList
                    .Union(dtoVUDetail_yList == null ? new List<DTO_VisualUnitDetail>() : dtoVUDetail_yList)
                    .Where(dim => dim.MetaDataId == chartSwitch.CategoryMetaDataId &&
                                  dim.MetaDataBin.Id == chartSwitch.CategoryMetaDataBinId);
                if (!Helper.IsNullOrEmpty(categoryDims))
                {
                    DTO_VisualUnitDetail categoryDim = categoryDims.FirstOrDefault();
                    // Bin ids are compared only when the matching detail has a bin; a different
                    // metadata id alone also forces the swap.
                    if (categoryDim.MetaDataId != dtoVUDetail_dim1.MetaDataId ||
                        (categoryDim.MetaDataBin != null && categoryDim.MetaDataBin.Id != dtoVUDetail_dim1.MetaDataBin.Id))
                        swapAxes = true;
                }
            }
            else if ((dim1HLDataType == HLDataType.Date && dim2HLDataType == HLDataType.Date) ||
                     (dim1HLDataType != HLDataType.Date && dim2HLDataType != HLDataType.Date))
            {
                // The dimension with more distinct values goes on the category axis. For example,
                // 3 regions as dim1 against 12 months as dim2 swaps them; equal counts keep the
                // order.
                if (xAxisDT.Rows.Count < yAxisDT.Rows.Count)
                {
                    swapAxes = true;
                }
            }
            else
            {
                // only one is a date type
                if (dim1HLDataType == HLDataType.Date)
                    swapAxes = false;
                else if (dim2HLDataType == HLDataType.Date)
                    swapAxes = true;
            }

            // do we swap axes as we load the UI widgets?
            if (swapAxes)
            {
                // Only the detail references are exchanged; from here on dim1 is the category and
                // dim2 the series.
                DTO_VisualUnitDetail dtoTemp = dtoVUDetail_dim1;
                dtoVUDetail_dim1 = dtoVUDetail_dim2;
                dtoVUDetail_dim2 = dtoTemp;
            }

            // initialize chartswitch object for future VU chart component builds
            clientDtoResponse.chartSwitch.CategoryMetaDataId = dtoVUDetail_dim1.MetaDataId;
            // The resolved roles are recorded for later chart-switch renders; filter stays -1
            // because this two-dimension layout has no filter dimension.
            clientDtoResponse.chartSwitch.CategoryMetaDataBinId = dtoVUDetail_dim1.MetaDataBin.Id;
            clientDtoResponse.chartSwitch.SeriesMetaDataId = dtoVUDetail_dim2.MetaDataId;
            clientDtoResponse.chartSwitch.SeriesMetaDataBinId = dtoVUDetail_dim2.MetaDataBin.Id;
            clientDtoResponse.chartSwitch.FilterMetaDataId = -1;
            clientDtoResponse.chartSwitch.FilterMetaDataBinId = -1;

            // Names and types are read again because the swap may have exchanged the details
            // behind them.
            dim1FieldName = GetBinnedFieldName(dtoVUDetail_dim1);
            dim2FieldName = GetBinnedFieldName(dtoVUDetail_dim2);

            dim1HLDataType = dtoVUDetail_dim1.MetaData.DataType;
            dim2HLDataType = dtoVUDetail_dim2.MetaData.DataType;


            // The category field names the x-axis, the series field names the legend, and the
            // formatted measure name titles the y-axis.
            clientDtoResponse.chartData.xAxis.title = dim1FieldName;
            clientDtoResponse.chartData.legendTitle = dim2FieldName;
            clientDtoResponse.chartData.yAxis.title = RunVUHelper.GetFormattedMeasureName(dtoVUDetail_measure);

            // get the suffix formatter for the measure
            HLDataType measureHLDataType = HLDataType.Unknown;
            if (dtoVUDetail_dim1.MetaDataBin != null)
            {
                if (dtoVUDetail_dim1.MetaDataBin.DataType != HLDataType.Unknown)
                    measureHLDataType = dtoVUDetail_dim1.MetaDataBin.DataType;
            }
            if (measureHLDataType == HLDataType.Unknown)
                measureHLDataType = dtoVUDetail_dim1.MetaData.DataType;

            // sort the datatable by xAxis and as measures are generated
            // this gives the possibility of an ordering based on the measure to be used on the xAxis
            DataTable sortedData = SmartSortDataTable(_sqlResultDataTable, dtoVisualUnit, dtoVUDetail_dim1,
                chartSettings, "");
            // mdv is used only to read distinct series values below. The grouping that follows
            // yields one entry per distinct category value in first-appearance order of the sorted
            // table. Each entry sums the column named by the y-axis title, e.g. rows
            // (A,5),(B,2),(A,1) give A=6 then B=2.
            DataView mdv = new DataView(sortedData);

            // sum measure data on the x axis in order to get the correct count
            var vod = sortedData.AsEnumerable().GroupBy(b => b.Field<object>
                    (dim1FieldName),
                    (xt, a) => new
                    {
                        xt,
                        asum = a.Sum(x => x.Field<object>(clientDtoResponse.chartData.yAxis.title).ConvertToDouble())
                    }
                )
                .ToList()
                .Select(d => new { d.xt, d.asum }).ToList();

            // apply a sort order to the axis data
            switch (chartSettings.ChartSortOrder)
            {
                // Ascending puts the smallest total first, so A=6,B=2 becomes B,A. Any sort order
                // without a case keeps the SmartSortDataTable order, and OrderBy keeps that order
                // for ties.
                case SortOrder.Ascending:

                    vod = vod
                        .OrderBy(xItem => xItem.asum)
                        .Select(xItem => new { xt = xItem.xt, asum = xItem.asum })
                        .ToList();

                    break;

                // Descending puts the largest total first.
                case SortOrder.Descending:

                    vod = vod
                        .OrderByDescending(xItem => xItem.asum)
                        .Select(xItem => new { xt = xItem.xt, asum = xItem.asum })
                        .ToList();

                    break;
            }

            var valuesOrdered = vod;

            // totalRows counts every distinct category before the cap below and drives the message
            // at the end.
            clientDtoResponse.totalRows = valuesOrdered.Count();

            // write a response for each data point
            int valueOrdered_Index = 1;

            //store number of columns for each axis value
            Dictionary<string, double> dictDataPointTotals = new Dictionary<string, double>();
            // The counter starts at 1 and the loop breaks when it reaches 900, so at most 899
            // categories are written. A null category key is labelled "(unknown)".
            foreach (var valueOrdered in valuesOrdered)
            {
                // optimize this loop to retrieve a limited number of records for performance reasons
                if (valueOrdered_Index >= 900) break;

                // for now; only support x axis fields with x values
                dimValue_data = "";
                if (valueOrdered.xt == null)
                {
                    dimValue_data = "(unknown)";
                }
                else
                {
                    dimValue_data = valueOrdered.xt.ConvertToString();
                }

                // The order of this list fixes the position that every series point must match.
                clientDtoResponse.chartData.xAxis.category.Add(GetFormattedDimensionDataPoint(dtoVUDetail_dim1, ""
                    , dimValue_data, null, false).value);
                valueOrdered_Index++;
            }


            // 1-based series number, used as the first part of each drill cellId.
            int valueIndex = 1;

            // get unique set by series and store in temp array
            DataTable yAxisUniqueDT = SortDataTable(mdv.ToTable(true, dim2FieldName),
                string.Format("{0} {1}", dim2FieldName, GetSortOrder(SortOrderViewType.Configuration, dtoVUDetail_dim2, HLDataType.Date, null)));

            // draw the series
            foreach (DataRow yAxisRow in yAxisUniqueDT.Rows)
            {
                // Series come from the distinct series values of the sorted data, ordered by
                // SortDataTable with the direction GetSortOrder gives for dim2; each value becomes
                // one ChartDataSeries.
                ChartDataSeries dataSeries = new ChartDataSeries();

                // DBNull.ToString() returns an empty string, so null series values become
                // "(unknown)".
                dim2Value = yAxisRow[dim2FieldName].ToString();
                if (string.IsNullOrEmpty(dim2Value))
                {
                    dim2Value = "(unknown)";
                }
                dim2drillValue = (GetFormattedDimensionDataPoint(dtoVUDetail_dim2, null, dim2Value, null, false).value);
                dataSeries.name = dim2drillValue;
                dataSeries.measuretype = dtoVUDetail_measure.MetaData.DataType;

                // select rows from current y axis
                DataRow[] selectedRows = sortedData.Select(
                    string.Format("[{0}] {1}"
                    , dim2FieldName, GetSelectFilterClause(dim2Value)));

                // selectedRows holds this series' rows, filtered with the clause from
                // GetSelectFilterClause. Resetting the counter makes every series walk the same
                // capped categories as the category list, so points align index by index.
                valueOrdered_Index = 1;

                // now add the individual x axis values
                foreach (var valueOrdered in valuesOrdered)
                {
                    // optimize this loop to retrieve a limited number of records for performance reasons
                    if (valueOrdered_Index >= 900) break;

                    // for now; only support x axis fields with x values
                    dim1Value = valueOrdered.xt.ConvertToString();
                    // Empty values use the same "(unknown)" label as empty row values below, so
                    // they still compare equal.
                    if (string.IsNullOrEmpty(dim1Value))
                    {
                        dim1Value = "(unknown)";
                    }

                    dim1drillValue = GetFormattedDimensionDataPoint(dtoVUDetail_dim1, valueOrdered.xt.ConvertToString()
                        , dim1Value, null, false).value;

                    double columnValue = 0d;

                    if (selectedRows.Count() > 0)
                    {
                        // The dictionary keeps a running measure total per category across series;
                        // TryGetValue leaves 0 for a category not seen yet. For example, series 1
                        // adds 4 to "A" and series 2 adds 3, leaving 7.
                        dictDataPointTotals.TryGetValue(dim1Value, out columnValue);
                        bool sodFound = false;
                        foreach (DataRow foundRow in selectedRows)
                        {
                            foundRowValue = foundRow[dim1FieldName].ToString();
                            if (string.IsNullOrEmpty(foundRowValue))
                            {
                                foundRowValue = "(unknown)";
                            }

                            // Categories are matched by their string forms, and only the first
                            // matching row counts because of the break.
                            if (dim1Value == foundRowValue)
                            {
                                var dataColumn = sortedData.Columns[meaFieldDesc];

                                // add up the values for records grouped by the row.
                                columnValue += foundRow[dataColumn].ConvertToDouble();

                                dataSeries.data.Add(GetChartMeasureDataPoint(dtoVUDetail_measure,
                                    foundRow[dataColumn].ToString().ConvertToDouble()));

                                sodFound = true;
                                break;
                            }

                        }
                        // A zero point keeps the series length equal to the category count when
                        // this series has no row for the category.
                        if (!sodFound)
                        {
                            dataSeries.data.Add(0.00);
                        }

                        //update hashmap of y axis values
                        dictDataPointTotals[dim1Value] = columnValue;
                    }
                    else
                    {
                        // A series with no rows at all gets zero for every category.
                        dataSeries.data.Add(0.00);
                    }

                    dim1drillValue = GetFormattedDimensionDataPoint(dtoVUDetail_dim1, valueOrdered.xt.ConvertToString(), dim1Value, false, false, null, false).value;
                    dim2drillValue = GetFormattedDimensionDataPoint(dtoVUDetail_dim2, null, dim2Value, false, false, null, false).value;

                    DrillThruDP drillThruDP = new DrillThruDP();
                    drillThruDP.meId = dtoVUDetail_measure.MetaDataId;
                    // The cell id is series then category position, e.g. the second series at the
                    // third category gives "2_3".
                    drillThruDP.cellId = String.Format("{0}_{1}", valueIndex, valueOrdered_Index);
                    drillThruDP.vuDeId = dtoVUDetail_measure.DetailId;

                    DrillThruDimDP dimDP_1 = new DrillThruDimDP();
                    dimDP_1.mdId = dtoVUDetail_dim1.MetaDataId;
                    dimDP_1.mdBId = dtoVUDetail_dim1.MetaDataBin.Id;
                    dimDP_1.val = dim1drillValue;
                    // Each dimension gets its own drill flag from CanDrillThru, using the
                    // "(unknown)"-substituted value.
                    dimDP_1.drill = CanDrillThru(dtoVisualUnit, dtoVUDetail_dim1, dim1Value, dtoVUDetail_measure);
                    drillThruDP.dimDPs.Add(dimDP_1);

                    DrillThruDimDP dimDP_2 = new DrillThruDimDP();
                    dimDP_2.mdId = dtoVUDetail_dim2.MetaDataId;
                    dimDP_2.mdBId = dtoVUDetail_dim2.MetaDataBin.Id;
                    dimDP_2.val = dim2drillValue;
                    dimDP_2.drill = CanDrillThru(dtoVisualUnit, dtoVUDetail_dim2, dim2Value, dtoVUDetail_measure);
                    drillThruDP.dimDPs.Add(dimDP_2);

                    // One drill point is added per series and category, in series-major order.
                    clientDtoResponse.drillThruDPList.Add(drillThruDP);
                    valueOrdered_Index++;
                }
                clientDtoResponse.chartData.dataSeries.Add(dataSeries);
                valueIndex += 1;
            }

            // After the series loop, valueIndex is the series count plus one, so summary cells get
            // ids such as "4_1" after three series.
            valueOrdered_Index = 1;

            // default logic for displaying a percentage stacked bar chart
            if (chartSettings.ShowChartSummation || chartSettings.showPercentageTrend)
            {
                // The summation series holds the per-category totals from the grouping, covering
                // every category without the 899 cap. It is inserted ahead of the dimension
                // series.
                if (chartSettings.ShowChartSummation)
                {
                    var cumulativeData = from xValues in valuesOrdered
                                         select xValues.asum;

                    // summation
                    ChartDataSeries dataSeriesSummation = new ChartDataSeries();
                    dataSeriesSummation.name = "SUMMATION";
                    dataSeriesSummation.measuretype = dtoVUDetail_measure.MetaData.DataType;
                    dataSeriesSummation.data = cumulativeData.ToList();
                    clientDtoResponse.chartData.dataSeries.Insert(0, dataSeriesSummation);
                }
                // This series carries the same totals under the name PERCENTAGE. It is inserted at
                // index 0 after SUMMATION, so with both flags on PERCENTAGE comes first.
                if (chartSettings.showPercentageTrend)
                {
                    var cumulativeData = from xValues in valuesOrdered
                                         select xValues.asum;

                    ChartDataSeries dataSeriesSummation = new ChartDataSeries();
                    dataSeriesSummation.name = "PERCENTAGE";
                    dataSeriesSummation.measuretype = dtoVUDetail_measure.MetaData.DataType;
                    dataSeriesSummation.data = cumulativeData.ToList();
                    clientDtoResponse.chartData.dataSeries.Insert(0, dataSeriesSummation);
                }

                // for each x axis value
                foreach (var valueOrdered in valuesOrdered)
                {
                    // One drill point per category, over all categories, each carrying only the
                    // category dimension.
                    dim1drillValue = GetFormattedDimensionDataPoint(dtoVUDetail_dim1, "",
                        valueOrdered.xt.ConvertToString(), false, false, null, false).value;

                    dim2drillValue = GetFormattedDimensionDataPoint(dtoVUDetail_dim2, "",
                        valueOrdered.asum.ToString(), false, false, null, false).value;

                    DrillThruDP drillThruDP = new DrillThruDP();

                    drillThruDP.meId = dtoVUDetail_measure.MetaDataId;
                    // All summary cells share the first id part, with positions counting from 1.
                    drillThruDP.cellId = String.Format("{0}_{1}", valueIndex, valueOrdered_Index);
                    drillThruDP.vuDeId = dtoVUDetail_measure.DetailId;

                    DrillThruDimDP dimDP_1 = new DrillThruDimDP();
                    dimDP_1.mdId = dtoVUDetail_dim1.MetaDataId;
                    dimDP_1.mdBId = dtoVUDetail_dim1.MetaDataBin.Id;
                    dimDP_1.val = dim1drillValue;
                    // Here CanDrillThru gets the raw converted value, without the "(unknown)"
                    // substitution.
                    dimDP_1.drill = CanDrillThru(dtoVisualUnit, dtoVUDetail_dim1, valueOrdered.xt.ConvertToString(), dtoVUDetail_measure);
                    drillThruDP.dimDPs.Add(dimDP_1);

                    clientDtoResponse.drillThruDPList.Add(drillThruDP);
                    valueOrdered_Index++;
                }
            }

            // Exactly 900 categories produce the "Only first 900 of 900" wording.
            if (clientDtoResponse.totalRows == 900)
            {
                clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed."
                    , 900, clientDtoResponse.totalRows, WebUtility.HtmlEncode(dim1FieldName));
            }

            // Fewer categories give, e.g., "All 12 of 12". The field name is HTML-encoded because
            // the message carries <strong> markup.
            if (clientDtoResponse.totalRows < 900)
            {
                clientDtoResponse.maxCategoriesMessage =
                    string.Format("All {0} of {1} <strong>{2}</strong> values are displayed.", clientDtoResponse.totalRows, clientDtoResponse.totalRows, WebUtility.HtmlEncode(dim1FieldName));
            }

            // More than 900, e.g. 1500, gives "Only first 900 of 1500". ShowChartSummation is
            // cleared on chartSettings only after the summary series above were built.
            if (clientDtoResponse.totalRows > 900)
            {
                chartSettings.ShowChartSummation = false;
                clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed."
                    , 900, clientDtoResponse.totalRows, WebUtility.HtmlEncode(dim1FieldName));
            }


            // No path returns false; exceptions from the helpers or data access propagate to the
            // caller.
            return true;
        }
    }
}
