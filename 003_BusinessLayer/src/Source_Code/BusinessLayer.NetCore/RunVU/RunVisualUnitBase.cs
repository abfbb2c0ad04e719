/*
 * Turns a visual unit's query result into chart payloads: a stacked-bar chart over three
 * dimensions with a clickable filter list, and a pie chart over one dimension. Each chart method
 * reads the first table of the result DataSet and resolves dimension columns through
 * GetBinnedFieldName. It then fills clientDtoResponse with axis titles, data series, one
 * drill-through record per plotted cell and, past a 900-value cap, a warning message. When the
 * result has rows, each method disposes the DataSet it was handed. Both methods return true, and
 * they set displayChart only when at least one series was added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// Escapes the value for a JavaScript string literal first and then HTML-encodes the
        /// result, so it can sit inside a single-quoted JS argument within a double-quoted onclick
        /// attribute. The browser HTML-decodes the attribute before the script parses it, so the
        /// two steps must run in this order; a null value becomes an empty string.
        /// </summary>
        private static string EncodeJsStringForAttribute(string value)
        {
            return WebUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(value ?? string.Empty));
        }
        /// <summary>
        /// Requires a non-empty MeasureList and three dimensions: either two X axes plus at least
        /// one Y axis, or two Y axes plus at least one X axis. Each dimension gets a role
        /// (category, series or filter), the data is filtered or aggregated by the selected filter
        /// value, and per-category stack totals are built. One series is then emitted per distinct
        /// series value. The chartSwitch and chartSettings arguments steer role choice, sorting and
        /// the optional summation series.
        /// </summary>
        protected static bool RunVisualUnitChart_StackedBar(ValtaTo.BusinessLayer.Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest,
            RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit,
            Helper.ChartVariationType chartVariationType, DTO_ChartSwitch chartSwitch, DTO_ChartSettings chartSettings,
            Helper.VisualUnitViewerType vuViewerType)
        {
            // When the set has rows it is disposed in the finally block below, so the caller's
            // VisualUnitData cannot be used after this call.
            DataSet dataSet = responseRunVisualUnit.VisualUnitData;
            DTO_VisualUnit vu = responseRunVisualUnit.VisualUnit;
            // Read before the row-count check, so MeasureList[0] must exist even for an empty
            // result.
            DTO_VisualUnitDetail m0 = vu.MeasureList[0];

            // With no rows nothing is filled in here, and the method still returns true.
            if (Helper.GetDataSetRowCount(dataSet) > 0)
            {
                DataTable innerDataSet = dataSet.Tables[0];
                // Column in the result table that holds the aggregated measure; measure values are
                // read from rows through this name.
                string tmpMeasureName = GetRawAggregratedMeasureName(m0);
                string dimensionDataPoint = string.Empty;
                string formattedDimensionDataPoint = string.Empty;
                string tmpFilterValue = string.Empty;
                string formattedFilterValue = string.Empty;
                string formattedFilterValueTemp = string.Empty;
                DTO_VisualUnitDetail transformView1DTO = null;
                DTO_VisualUnitDetail transformView2DTO = null;
                DTO_VisualUnitDetail transformView3DTO = null;
                string transformView1 = string.Empty;
                string transformView2 = string.Empty;
                string transformView3 = string.Empty;
                // Two X axes make the X fields dim1 and dim2 and the first Y field dim3. In any
                // other case the first two Y fields become dim1 and dim2 and the first X field
                // becomes dim3.
                if (vu.XAxisList.Count == 2)
                {
                    transformView1DTO = vu.XAxisList[0];
                    transformView2DTO = vu.XAxisList[1];
                    transformView3DTO = vu.YAxisList[0];
                }
                else
                {
                    transformView1DTO = vu.YAxisList[0];
                    transformView2DTO = vu.YAxisList[1];
                    transformView3DTO = vu.XAxisList[0];
                }
                transformView1 = GetBinnedFieldName(transformView1DTO);
                transformView2 = GetBinnedFieldName(transformView2DTO);
                transformView3 = GetBinnedFieldName(transformView3DTO);

                // The distinct-value count of each dimension decides its default role below.
                DataView dataView = new DataView(innerDataSet);
                DataTable distinctCategories = dataView.ToTable(true, new string[1] { transformView1 });
                DataTable distinctSeries = dataView.ToTable(true, new string[1] { transformView2 });
                DataTable distinctFilterValues = dataView.ToTable(true, new string[1] { transformView3 });

                // Declared outside the try so the finally block can dispose whichever of them were
                // created.
                DataTable distinctFilterDataTable = null;
                DataTable distinctCategoryDataTable = null;
                DataTable workDataTable = null;

                try
                {
                    //Reset Baseline
                    DTO_VisualUnitDetail categoryMeasure = null;
                    DTO_VisualUnitDetail seriesMeasure = null;
                    DTO_VisualUnitDetail filterMeasure = null;

                    string categoryMeasureName = string.Empty;
                    string seriesMeasureName = string.Empty;
                    string filterMeasureName = string.Empty;

                    // Dimensions are ranked by distinct-value count, ascending: the fewest becomes
                    // the filter, the middle one the series and the most the category. Example:
                    // dim1=12, dim2=3, dim3=40 gives the order dim2, dim1, dim3, so dim2 is the
                    // filter, dim1 the series and dim3 the category. OrderBy is stable, so ties
                    // keep the order dim1, dim2, dim3.
                    var dicSortedValues = new Dictionary<string, int>();
                    dicSortedValues.Add("dim1", distinctCategories.Rows.Count);
                    dicSortedValues.Add("dim2", distinctSeries.Rows.Count);
                    dicSortedValues.Add("dim3", distinctFilterValues.Rows.Count);

                    var orderedBaseline = from k in dicSortedValues.Keys
                                          orderby dicSortedValues[k] ascending
                                          select k;

                    List<string> tmpBaseline = new List<string>();
                    foreach (var item in orderedBaseline)
                    {
                        tmpBaseline.Add(item);
                    }

                    // The first ranked key chooses the filter, and the second ranked key chooses
                    // which of the remaining two becomes the series; the last one is the category.
                    if (tmpBaseline[0] == "dim1")
                    {
                        //dim1 is the filter
                        filterMeasure = transformView1DTO;

                        if (tmpBaseline[1] == "dim2")
                        {
                            seriesMeasure = transformView2DTO;
                            categoryMeasure = transformView3DTO;
                        }
                        else
                        {
                            seriesMeasure = transformView3DTO;
                            categoryMeasure = transformView2DTO;
                        }
                    }
                    else if (tmpBaseline[0] == "dim2")
                    {
                        //dim2 is the filter
                        filterMeasure = transformView2DTO;

                        if (tmpBaseline[1] == "dim3")
                        {
                            seriesMeasure = transformView3DTO;
                            categoryMeasure = transformView1DTO;
                        }
                        else
                        {
                            seriesMeasure = transformView1DTO;
                            categoryMeasure = transformView3DTO;
                        }
                    }
                    else
                    {
                        //dim3 is the filter
                        filterMeasure = transformView3DTO;

                        if (tmpBaseline[1] == "dim1")
                        {
                            seriesMeasure = transformView1DTO;
                            categoryMeasure = transformView2DTO;
                        }
                        else
                        {
                            seriesMeasure = transformView2DTO;
                            categoryMeasure = transformView1DTO;
                        }
                    }

                    // A CategoryMetaDataId of -1 keeps the ranking above. Otherwise the dimension
                    // whose MetaDataId and bin Id both match becomes the category, and the series
                    // pair is tested against only one of the other two. If that test fails, the
                    // other one becomes the series. If no dimension matches the category ids, the
                    // ranked roles stand. MetaDataBin must be non-null on all three details.
                    if (chartSwitch.CategoryMetaDataId != -1)
                    {
                        if (transformView1DTO.MetaDataId == chartSwitch.CategoryMetaDataId && transformView1DTO.MetaDataBin.Id == chartSwitch.CategoryMetaDataBinId)
                        {
                            categoryMeasure = transformView1DTO;
                            if (transformView2DTO.MetaDataId == chartSwitch.SeriesMetaDataId && transformView2DTO.MetaDataBin.Id == chartSwitch.SeriesMetaDataBinId)
                            {
                                seriesMeasure = transformView2DTO;
                                filterMeasure = transformView3DTO;
                            }
                            else
                            {
                                seriesMeasure = transformView3DTO;
                                filterMeasure = transformView2DTO;
                            }
                        }
                        else if (transformView2DTO.MetaDataId == chartSwitch.CategoryMetaDataId && transformView2DTO.MetaDataBin.Id == chartSwitch.CategoryMetaDataBinId)
                        {
                            categoryMeasure = transformView2DTO;
                            if (transformView1DTO.MetaDataId == chartSwitch.SeriesMetaDataId && transformView1DTO.MetaDataBin.Id == chartSwitch.SeriesMetaDataBinId)
                            {
                                seriesMeasure = transformView1DTO;
                                filterMeasure = transformView3DTO;
                            }
                            else
                            {
                                seriesMeasure = transformView3DTO;
                                filterMeasure = transformView1DTO;
                            }
                        }
                        else if (transformView3DTO.MetaDataId == chartSwitch.CategoryMetaDataId && transformView3DTO.MetaDataBin.Id == chartSwitch.CategoryMetaDataBinId)
                        {
                            categoryMeasure = transformView3DTO;
                            if (transformView1DTO.MetaDataId == chartSwitch.SeriesMetaDataId && transformView1DTO.MetaDataBin.Id == chartSwitch.SeriesMetaDataBinId)
                            {
                                seriesMeasure = transformView1DTO;
                                filterMeasure = transformView2DTO;
                            }
                            else
                            {
                                seriesMeasure = transformView2DTO;
                                filterMeasure = transformView1DTO;
                            }
                        }
                    }

                    // Writes the final role assignment, whether it came from ranking or from
                    // chartSwitch, into the response.
                    clientDtoResponse.chartSwitch.CategoryMetaDataId = categoryMeasure.MetaDataId;
                    clientDtoResponse.chartSwitch.CategoryMetaDataBinId = categoryMeasure.MetaDataBin.Id;
                    clientDtoResponse.chartSwitch.SeriesMetaDataId = seriesMeasure.MetaDataId;
                    clientDtoResponse.chartSwitch.SeriesMetaDataBinId = seriesMeasure.MetaDataBin.Id;
                    clientDtoResponse.chartSwitch.FilterMetaDataId = filterMeasure.MetaDataId;
                    clientDtoResponse.chartSwitch.FilterMetaDataBinId = filterMeasure.MetaDataBin.Id;

                    // These binned names are the column names used in every DataView, Select and
                    // sort expression below.
                    categoryMeasureName = GetBinnedFieldName(categoryMeasure);
                    seriesMeasureName = GetBinnedFieldName(seriesMeasure);
                    filterMeasureName = GetBinnedFieldName(filterMeasure);

                    List<string> distinctCategoryValues = new List<string>();
                    List<string> unsortedCategoryValues = new List<string>();
                    List<string> distinctFilterValueList = new List<string>();

                    string unsortedCategory = string.Empty;
                    string distinctCategory = string.Empty;
                    string rowCategoryValue = string.Empty;
                    string distinctFilterValueDisplayValue = string.Empty;

                    // Starts at 1 so the filter loop can recognise its first row when no filter
                    // value was requested.
                    int tmpCount = 1;
                    bool disableChart = false;

                    // For CollaborationExceptionTable viewers the filter list and the
                    // filter/aggregate step are skipped. Instead the rows are sorted by category
                    // then series, and each series carries column groups stacked by filter value.
                    if (vuViewerType == Helper.VisualUnitViewerType.CollaborationExceptionTable)
                    {
                        disableChart = true;
                    }
                    if (!disableChart)
                    {
                        string filterListSelectedValue = string.Empty;
                        // Only the first request filter counts; an empty selection falls back to
                        // totalDisplayString on the first filter row.
                        if (clientDtoRequest.chartFilter.Count() > 0)
                        {
                            filterListSelectedValue = clientDtoRequest.chartFilter[0].filterValue;
                        }

                        // Distinct filter and category values, each sorted ascending on its own
                        // column.
                        distinctFilterDataTable = SortDataTable(dataView.ToTable(true, new string[1] { filterMeasureName }), string.Format("{0} ASC", filterMeasureName));
                        distinctCategoryDataTable = SortDataTable(dataView.ToTable(true, new string[1] { categoryMeasureName }), string.Format("{0} ASC", categoryMeasureName));

                        // Builds two parallel lists, raw filter values and their formatted display
                        // values, at matching indexes; empty values become "(unknown)". A
                        // requested value that equals a raw value or totalDisplayString sets the
                        // raw and display selection. If the request matches nothing and is not the
                        // total, formattedFilterValue stays empty.
                        foreach (DataRow drDistinctRow in distinctFilterDataTable.Rows)
                        {
                            unsortedCategory = drDistinctRow[filterMeasureName].ToString();
                            if (string.IsNullOrEmpty(unsortedCategory))
                            {
                                unsortedCategory = "(unknown)";
                            }

                            distinctFilterValueDisplayValue = GetFormattedDimensionDataPoint(filterMeasure, null, unsortedCategory).value;

                            distinctFilterValueList.Add(unsortedCategory);
                            unsortedCategoryValues.Add(distinctFilterValueDisplayValue);

                            if (!string.IsNullOrEmpty(filterListSelectedValue))
                            {
                                if (unsortedCategory == filterListSelectedValue || filterListSelectedValue == totalDisplayString)
                                {
                                    formattedFilterValue = filterListSelectedValue;
                                    formattedFilterValueTemp = distinctFilterValueDisplayValue;
                                }
                            }
                            else
                            {
                                if (tmpCount == 1)
                                {
                                    formattedFilterValue = totalDisplayString;
                                    formattedFilterValueTemp = totalDisplayString;
                                }
                            }
                            tmpCount++;
                        }

                        // Category raw values, with empty values shown as "(unknown)", are passed
                        // to AggregateDataTable when the total is selected.
                        foreach (DataRow drDistinctRow in distinctCategoryDataTable.Rows)
                        {
                            unsortedCategory = drDistinctRow[categoryMeasureName].ToString();
                            if (string.IsNullOrEmpty(unsortedCategory))
                            {
                                unsortedCategory = "(unknown)";
                            }
                            distinctCategoryValues.Add(unsortedCategory);
                        }

                        // Updated filter list values
                        ChartFilter tmpChartFilter = new ChartFilter();
                        // The filter entry returned to the client carries the raw and display
                        // lists together with the current selection in both forms.
                        tmpChartFilter.filterVUDetail = filterMeasure;
                        tmpChartFilter.rawValue = formattedFilterValue;
                        tmpChartFilter.rawValueList = distinctFilterValueList;
                        tmpChartFilter.displayValue = formattedFilterValueTemp;
                        tmpChartFilter.displayValueList = unsortedCategoryValues;

                        clientDtoResponse.filterList.Add(tmpChartFilter);
                        // Builds the filter list HTML with one li per filter value, then a final
                        // totalDisplayString item. The item whose raw value equals the selection
                        // gets the active class. The field name and labels are HTML-encoded, and
                        // the onclick argument goes through EncodeJsStringForAttribute.
                        StringBuilder sbFilterValues = new StringBuilder();
                        sbFilterValues.AppendFormat("<div class='filter-name'>Filter by {0}</div>", WebUtility.HtmlEncode(tmpChartFilter.filterVUDetail.MetaData.FieldName));
                        sbFilterValues.AppendFormat("<ul id='vu_chart_filter_list_{0}' class='filter-list'>", clientDtoRequest.visualUnitId);
                        // Reset to 0 because it now indexes unsortedCategoryValues in step with
                        // distinctFilterValueList.
                        tmpCount = 0;
                        foreach (string tmpFilterVal in distinctFilterValueList)
                        {
                            sbFilterValues.AppendFormat("<li class='{0}' onclick=\"javascript:valtaToWorkspaceVU.filterVisualUnitChart(this, {1}, {2}, '{3}'); return false;\">{4}</li>"
                                , (tmpFilterVal == formattedFilterValue) ? "filter-list-item-active" : "filter-list-item"
                                , clientDtoRequest.visualUnitId // vu id
                                , tmpChartFilter.filterVUDetail.MetaDataId //Meta Id of the FIlter
                                , EncodeJsStringForAttribute(tmpFilterVal)
                                , WebUtility.HtmlEncode(unsortedCategoryValues[tmpCount])
                            );
                            tmpCount++;
                        }
                        // The total item is always appended last and is active only when the
                        // selection is totalDisplayString.
                        sbFilterValues.AppendFormat("<li class='{0}' onclick=\"javascript:valtaToWorkspaceVU.filterVisualUnitChart(this, {1}, {2}, '{3}'); return false;\">{4}</li>"
                            , (formattedFilterValue == totalDisplayString) ? "filter-list-item-active" : "filter-list-item"
                            , clientDtoRequest.visualUnitId // vu id
                            , tmpChartFilter.filterVUDetail.MetaDataId //Meta Id of the FIlter
                            , EncodeJsStringForAttribute(totalDisplayString)
                            , WebUtility.HtmlEncode(totalDisplayString)
                        );
                        sbFilterValues.AppendFormat("</ul>");

                        clientDtoResponse.filterListAsHtml = sbFilterValues.ToString();

                        Helper.HLDataType tmpDataType = Helper.HLDataType.NT_Unknown;
                        if (transformView1DTO.MetaDataBin != null)
                        {
                            if (categoryMeasure.MetaDataBin.DataType != Helper.HLDataType.NT_Unknown)
                                tmpDataType = categoryMeasure.MetaDataBin.DataType;
                        }
                        if (tmpDataType == Helper.HLDataType.NT_Unknown)
                            tmpDataType = categoryMeasure.MetaData.DataType;

                        // A specific filter value restricts the rows with a Select clause built as
                        // "[filterColumn] " followed by GetSelectFilterClause and sorts them
                        // through SmartSortDataTable. The total selection instead passes the
                        // category values and all three column names to AggregateDataTable.
                        if (formattedFilterValue != totalDisplayString)
                        {
                            workDataTable = SmartSortDataTable(innerDataSet, vu, categoryMeasure, chartSettings,
                                string.Format("[{0}] {1}", filterMeasureName, GetSelectFilterClause(formattedFilterValue)));
                        }
                        else
                        {
                            workDataTable = AggregateDataTable(innerDataSet, distinctCategoryValues, tmpMeasureName, categoryMeasureName, seriesMeasureName, filterMeasureName, chartSettings.ChartSortOrder);
                        }
                    }
                    else
                    {
                        // Disabled-chart path: the whole result is sorted by category then by
                        // series, with each direction from GetSortOrder.
                        workDataTable = SortDataTable(innerDataSet, string.Format("{0} {1}, {2} {3}"
                            , categoryMeasureName
                            , GetSortOrder(Helper.SortOrderViewType.ChartTransposeMeasures_Alt, categoryMeasure, Helper.HLDataType.NT_Factoid_Single_Choice)
                            , seriesMeasureName
                            , GetSortOrder(Helper.SortOrderViewType.ChartTransposeMeasures_Alt, seriesMeasure, Helper.HLDataType.NT_Factoid_Single_Choice)
                        ));
                    }

                    // Drawing Chart starts here
                    dataView = new DataView(workDataTable);
                    // Categories and series are recomputed from the working table, because
                    // filtering can remove values; series are sorted by their own column.
                    distinctCategories = dataView.ToTable(true, new string[1] { categoryMeasureName });
                    distinctSeries = SortDataTable(dataView.ToTable(true, new string[1] { seriesMeasureName }), seriesMeasureName);

                    //Preparing chart
                    clientDtoResponse.chartData.xAxis.title = categoryMeasureName;
                    clientDtoResponse.chartData.legendTitle = seriesMeasureName;
                    // Both axis titles are used as column keys in the grouping below, so the x
                    // title must remain the raw category column name and the formatted measure
                    // name must match a column in workDataTable.
                    clientDtoResponse.chartData.yAxis.title = Utils.RunVUHelper.GetFormattedMeasureName(m0);

                    //Number of items in the stack graph;
                    DataTable displayList = dataView.ToTable();
                    // Sums the measure of every row per category value, across all series, to get
                    // each stack's height. Example: category A with rows 3 and 5 gives (A, 8).
                    // Groups keep the order in which each category first appears in workDataTable.
                    List<KeyValuePair<string, double>> displayVals = displayList.AsEnumerable()
                            .GroupBy(b => Helper.ConvertToString(b.Field<object>(clientDtoResponse.chartData.xAxis.title)))
                            .Select(g => new KeyValuePair<string, double>(g.Key, g.Sum(x => Helper.ConvertToDouble(x.Field<Object>(clientDtoResponse.chartData.yAxis.title)))))
                            .ToList();
                    
                    // Only Asc or Desc reorders the stacks by total; any other sort order keeps
                    // the table order from above.
                    if (chartSettings.ChartSortOrder == Helper.SortOrder.Asc)
                    {
                        displayVals = displayVals.OrderBy(s => s.Value).ToList();
                    }
                    if (chartSettings.ChartSortOrder == Helper.SortOrder.Desc)
                    {
                        displayVals = displayVals.OrderByDescending(s => s.Value).ToList();
                    }
                    List<KeyValuePair<string, double>> displayChartValues = displayVals;

                    //Number of items in the stack graph;
                    clientDtoResponse.totalRows = displayChartValues.Count();

                    // The counter starts at 1 and the loop breaks when it reaches 900, so at most
                    // 899 category labels are added.
                    int tmp1 = 1;
                    foreach (KeyValuePair<string, double> kvPair in displayChartValues)
                    {
                        if (tmp1 >= 900)
                            break;

                        string unsW = "";
                        if (string.IsNullOrEmpty(kvPair.Key))
                        {
                            unsW = "(unknown)";
                        }
                        else
                        {
                            unsW = kvPair.Key;
                        }
                        // The label is formatted from the raw key, in the same order used for
                        // every series' data below.
                        clientDtoResponse.chartData.xAxis.category.Add(GetFormattedDimensionDataPoint(categoryMeasure, "", kvPair.Key).value);
                        tmp1++;
                    }

                    // One-based series index; together with the category index it forms cellId,
                    // e.g. "2_5" is the second series at the fifth category.
                    int tmp2 = 1;
                    foreach (DataRow drSeriesRow in distinctSeries.Rows)
                    {
                        ChartDataSeries tmpDataSeries = new ChartDataSeries();
                        unsortedCategory = drSeriesRow[seriesMeasureName].ToString();
                        if (string.IsNullOrEmpty(unsortedCategory))
                        {
                            unsortedCategory = "(unknown)";
                        }
                        distinctCategory = GetFormattedDimensionDataPoint(seriesMeasure, null, unsortedCategory).value;
                        tmpDataSeries.name = distinctCategory;
                        tmpDataSeries.measuretype = m0.MetaData.DataType;
                        // Rows of this series only, matched on the raw value with "(unknown)"
                        // substituted for empty.
                        DataRow[] tmpResultList = workDataTable.Select(string.Format("[{0}] {1}", seriesMeasureName, GetSelectFilterClause(unsortedCategory)));

                        if (!disableChart)
                        {
                            // Emits exactly one value per displayed category, in x-axis order, so
                            // every series lines up with the category labels. A category/series
                            // pair with no row adds 0.
                            tmp1 = 1;
                            foreach (KeyValuePair<string, double> categoryValues in displayChartValues)
                            {
                                if (tmp1 >= 900)
                                    break;

                                tmpFilterValue = categoryValues.Key.ToString();
                                if (string.IsNullOrEmpty(tmpFilterValue))
                                {
                                    tmpFilterValue = "(unknown)";
                                }
                                dimensionDataPoint = GetFormattedDimensionDataPoint(categoryMeasure, "", tmpFilterValue).value;
                                if (tmpResultList.Count() > 0)
                                {
                                    bool hasRecord = false;
                                    foreach (DataRow dr in tmpResultList)
                                    {
                                        // Raw category values are compared with empty values
                                        // mapped to "(unknown)", matching how tmpFilterValue was
                                        // built; only the first matching row is used.
                                        rowCategoryValue = dr[categoryMeasureName].ToString();
                                        if (string.IsNullOrEmpty(rowCategoryValue))
                                        {
                                            rowCategoryValue = "(unknown)";
                                        }

                                        if (tmpFilterValue == rowCategoryValue)
                                        {
                                            DataColumn tmpDataColumn = workDataTable.Columns[tmpMeasureName];
                                            // The raw cell is converted to double and passed
                                            // through GetChartMeasureDataPoint before plotting.
                                            double measureValue = GetChartMeasureDataPoint(m0, Helper.ConvertToDouble(dr[tmpDataColumn].ToString()));
                                            tmpDataSeries.data.Add(measureValue);
                                            hasRecord = true;
                                            break;
                                        }
                                    }
                                    if (!hasRecord)
                                        tmpDataSeries.data.Add(0d);
                                }
                                else
                                {
                                    tmpDataSeries.data.Add(0d);
                                }

                                //Add additional data required for drill-thru
                                DrillThruDP tmpDrillThruDP = new DrillThruDP();
                                // Each plotted cell gets a drill-through record with three
                                // dimension entries: category, series and filter. The filter entry
                                // holds the current selection, which may be totalDisplayString.
                                tmpDrillThruDP.meId = m0.MetaDataId;
                                tmpDrillThruDP.cellId = string.Format("{0}_{1}", tmp2, tmp1);
                                tmpDrillThruDP.vuDeId = m0.DetailId;

                                DrillThruDimDP tmpDrillThruDimDP = new DrillThruDimDP();
                                tmpDrillThruDimDP.mdId = categoryMeasure.MetaDataId;
                                tmpDrillThruDimDP.mdBId = categoryMeasure.MetaDataBin.Id;
                                tmpDrillThruDimDP.val = dimensionDataPoint;
                                tmpDrillThruDimDP.drill = CanDrillThru(vu, categoryMeasure, tmpFilterValue, m0);
                                tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP);

                                DrillThruDimDP tmpDrillThruDimDP2 = new DrillThruDimDP();
                                tmpDrillThruDimDP2.mdId = seriesMeasure.MetaDataId;
                                tmpDrillThruDimDP2.mdBId = seriesMeasure.MetaDataBin.Id;
                                tmpDrillThruDimDP2.val = tmpDataSeries.name;
                                tmpDrillThruDimDP2.drill = CanDrillThru(vu, seriesMeasure, unsortedCategory, m0);
                                tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP2);

                                DrillThruDimDP tmpDrillThruDimDP3 = new DrillThruDimDP();
                                tmpDrillThruDimDP3.mdId = filterMeasure.MetaDataId;
                                tmpDrillThruDimDP3.mdBId = filterMeasure.MetaDataBin.Id;
                                tmpDrillThruDimDP3.val = formattedFilterValue;
                                tmpDrillThruDimDP3.drill = CanDrillThru(vu, filterMeasure, formattedFilterValue, m0);
                                tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP3);

                                clientDtoResponse.drillThruDPList.Add(tmpDrillThruDP);
                                tmp1++;
                            }
                        }
                        else
                        {
                            // Disabled-chart path: every row of this series, up to 899, becomes a
                            // column group whose stack label is the formatted filter value of that
                            // row, so no 0 padding is added for missing categories.
                            tmp1 = 1;
                            foreach (DataRow drDataRow in tmpResultList)
                            {
                                if (tmp1 >= 900)
                                    break;

                                tmpFilterValue = drDataRow[categoryMeasureName].ToString();
                                if (string.IsNullOrEmpty(tmpFilterValue))
                                {
                                    tmpFilterValue = "(unknown)";
                                }
                                dimensionDataPoint = GetFormattedDimensionDataPoint(categoryMeasure, "", tmpFilterValue).value;

                                formattedFilterValueTemp = drDataRow[filterMeasureName].ToString();
                                if (string.IsNullOrEmpty(formattedFilterValueTemp))
                                {
                                    formattedFilterValueTemp = "(unknown)";
                                }
                                formattedDimensionDataPoint = GetFormattedDimensionDataPoint(filterMeasure, null, formattedFilterValueTemp).value;

                                DataColumn tmpDataColumn = workDataTable.Columns[tmpMeasureName];
                                double measureValue = GetChartMeasureDataPoint(m0, Helper.ConvertToDouble(drDataRow[tmpDataColumn].ToString()));

                                tmpDataSeries.dataColGrp.Add
                                    (
                                        new ColumnGroup() { val = measureValue, stack = formattedDimensionDataPoint }
                                    );

                                //Add additional data required for drill-thru
                                DrillThruDP tmpDrillThruDP = new DrillThruDP();
                                tmpDrillThruDP.meId = m0.MetaDataId;
                                tmpDrillThruDP.cellId = string.Format("{0}_{1}", tmp2, tmp1);
                                tmpDrillThruDP.vuDeId = m0.DetailId;

                                DrillThruDimDP tmpDrillThruDimDP = new DrillThruDimDP();
                                tmpDrillThruDimDP.mdId = categoryMeasure.MetaDataId;
                                tmpDrillThruDimDP.mdBId = categoryMeasure.MetaDataBin.Id;
                                tmpDrillThruDimDP.val = dimensionDataPoint;
                                tmpDrillThruDimDP.drill = CanDrillThru(vu, categoryMeasure, tmpFilterValue, m0);
                                tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP);

                                DrillThruDimDP tmpDrillThruDimDP2 = new DrillThruDimDP();
                                tmpDrillThruDimDP2.mdId = seriesMeasure.MetaDataId;
                                tmpDrillThruDimDP2.mdBId = seriesMeasure.MetaDataBin.Id;
                                // The series entry joins the series name and the raw filter value
                                // with "_##_", e.g. "North_##_Q1_##_", so the cell identifies
                                // both.
                                tmpDrillThruDimDP2.val = string.Format("{0}_##_{1}_##_", tmpDataSeries.name, formattedFilterValueTemp);
                                tmpDrillThruDimDP2.drill = CanDrillThru(vu, seriesMeasure, unsortedCategory, m0);
                                tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP2);

                                DrillThruDimDP tmpDrillThruDimDP3 = new DrillThruDimDP();
                                tmpDrillThruDimDP3.mdId = filterMeasure.MetaDataId;
                                tmpDrillThruDimDP3.mdBId = filterMeasure.MetaDataBin.Id;
                                tmpDrillThruDimDP3.val = formattedFilterValueTemp;
                                tmpDrillThruDimDP3.drill = CanDrillThru(vu, filterMeasure, formattedFilterValueTemp, m0);
                                tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP3);

                                clientDtoResponse.drillThruDPList.Add(tmpDrillThruDP);
                                tmp1++;
                            }
                        }
                        clientDtoResponse.chartData.dataSeries.Add(tmpDataSeries);
                        
                        tmp2++;
                    }

                    // Sum of all stacked groups;
                    // if option available to show sum of all stacks
                    if(chartSettings.ShowChartSummation){
                        // The optional summation series plots the stack totals in
                        // displayChartValues order. It uses every entry, without the 899-category
                        // limit applied to the labels.
                        ChartDataSeries tmpDataSeries2 = new ChartDataSeries();
                        tmpDataSeries2.name = "SUMMATION";
                        tmpDataSeries2.measuretype = m0.MetaData.DataType;

                        tmp1 = 1;
                        
                        tmpDataSeries2.data = displayChartValues.Select(dvals => (dvals.Value)).ToList();
                        clientDtoResponse.chartData.dataSeries.Add(tmpDataSeries2);

                        foreach (KeyValuePair<string, double> kvPair in displayChartValues)
                        {
                            dimensionDataPoint = GetFormattedDimensionDataPoint(categoryMeasure, "", kvPair.Key, true, false).value;
                            formattedFilterValueTemp = GetFormattedDimensionDataPoint(seriesMeasure, "", kvPair.Value.ToString(), true, false).value;

                            // Add additional data required for drill-thru
                            DrillThruDP tmpDrillThruDP = new DrillThruDP();
                            tmpDrillThruDP.meId = m0.MetaDataId;
                            // tmp2 is now one past the last real series, so summation cells
                            // continue the numbering; with 3 series they read "4_1", "4_2" and so
                            // on.
                            tmpDrillThruDP.cellId = string.Format("{0}_{1}", tmp2, tmp1);
                            tmpDrillThruDP.vuDeId = m0.DetailId;

                            DrillThruDimDP tmpDrillThruDimDP = new DrillThruDimDP();
                            tmpDrillThruDimDP.mdId = categoryMeasure.MetaDataId;
                            tmpDrillThruDimDP.mdBId = categoryMeasure.MetaDataBin.Id;
                            tmpDrillThruDimDP.val = dimensionDataPoint;
                            tmpDrillThruDimDP.drill = CanDrillThru(vu, categoryMeasure, tmpFilterValue, m0);
                            tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP);

                            DrillThruDimDP tmpDrillThruDimDP2 = new DrillThruDimDP();
                            tmpDrillThruDimDP2.mdId = seriesMeasure.MetaDataId;
                            tmpDrillThruDimDP2.mdBId = seriesMeasure.MetaDataBin.Id;
                            tmpDrillThruDimDP2.val = tmpDataSeries2.name;
                            tmpDrillThruDimDP2.drill = CanDrillThru(vu, seriesMeasure, tmpDataSeries2.name, m0);
                            tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP2);

                            DrillThruDimDP tmpDrillThruDimDP3 = new DrillThruDimDP();
                            tmpDrillThruDimDP3.mdId = filterMeasure.MetaDataId;
                            tmpDrillThruDimDP3.mdBId = filterMeasure.MetaDataBin.Id;
                            tmpDrillThruDimDP3.val = formattedFilterValue;
                            tmpDrillThruDimDP3.drill = CanDrillThru(vu, filterMeasure, formattedFilterValue, m0);
                            tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP3);

                            clientDtoResponse.drillThruDPList.Add(tmpDrillThruDP);
                            tmp1++;
                        }
                    }
                    // Drawing Chart ENDS here
                    if (clientDtoResponse.totalRows > 900)
                    {
                        // Shown when there are more than 900 stack totals; the field name is
                        // HTML-encoded because the message itself contains markup.
                        clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed.", 900, clientDtoResponse.totalRows, WebUtility.HtmlEncode(transformView1));
                    }
                }
                catch (Exception)
                {
                    // A bare throw rethrows while keeping the original stack trace, and the
                    // finally block still runs.
                    throw;
                }
                finally
                {
                    // Disposes the working tables, the view, and the caller's DataSet with its
                    // first table.
                    if (workDataTable != null)
                    { workDataTable.Dispose(); }
                    if (distinctCategories != null)
                    { distinctCategories.Dispose(); }
                    if (distinctSeries != null)
                    { distinctSeries.Dispose(); }
                    if (distinctFilterDataTable != null)
                    { distinctFilterDataTable.Dispose(); }
                    if (distinctCategoryDataTable != null)
                    { distinctCategoryDataTable.Dispose(); }
                    if (dataView != null)
                    { dataView.Dispose(); }
                    if (innerDataSet != null)
                    { innerDataSet.Dispose(); }
                    if (dataSet != null)
                    { dataSet.Dispose(); }
                }
            }
            // displayChart is set to true only when a series was added; an empty result leaves it
            // unchanged.
            if (clientDtoResponse.chartData.dataSeries.Count > 0)
            {
                clientDtoResponse.displayChart = true;
            }
            return true;
        }

        /// <summary>
        /// Needs a non-empty MeasureList. The dimension is the single X field when there is exactly
        /// one X axis, and otherwise the first Y field. Every sorted row, not every distinct value,
        /// becomes its own one-value series with a drill-through record whose cellId is the row's
        /// 1-based position.
        /// </summary>
        protected static bool RunVisualUnitChart_Pie(ValtaTo.BusinessLayer.Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest,
            RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit)
        {
            DataSet dataSet = responseRunVisualUnit.VisualUnitData;
            DTO_VisualUnit dtoRequestView = responseRunVisualUnit.VisualUnit;

            if (Helper.GetDataSetRowCount(dataSet) > 0)
            {
                // The DataSet is disposed in the finally block when it has rows.
                DataTable innerDataSet = dataSet.Tables[0];
                try
                {
                    DTO_VisualUnitDetail tmpDTO = null;
                    DTO_VisualUnitDetail measureDTO0 = dtoRequestView.MeasureList[0];
                    string innerDataField = string.Empty;
                    string tmpMeasureName = GetRawAggregratedMeasureName(measureDTO0);

                    if (dtoRequestView.XAxisList.Count == 1)
                    {
                        tmpDTO = dtoRequestView.XAxisList[0];
                    }
                    else
                    {
                        tmpDTO = dtoRequestView.YAxisList[0];
                    }
                    innerDataField = GetBinnedFieldName(tmpDTO);

                    //Preparing chart
                    clientDtoResponse.chartData.xAxis.title = innerDataField;
                    // The formatted measure name is only a display title here; values are read
                    // through tmpMeasureName.
                    clientDtoResponse.chartData.yAxis.title = Utils.RunVUHelper.GetFormattedMeasureName(measureDTO0);

                    // Rows are ordered by the dimension column in the direction GetSortOrder
                    // returns for this detail.
                    DataTable dataTableSorted = SortDataTable(innerDataSet,
                        string.Format("{0} {1}"
                            , innerDataField
                            , GetSortOrder(Helper.SortOrderViewType.ChartTransposeMeasures_Alt, tmpDTO, Helper.HLDataType.NT_Factoid_Single_Choice)
                        )
                    );

                    int tmpCount = 1;
                    string unsortedCategory = string.Empty;
                    string distinctCategory = string.Empty;
                    foreach (DataRow drInnerDataRow in dataTableSorted.Rows)
                    {
                        // Breaks when the counter reaches 900, so at most 899 slices are added and
                        // tmpCount ends one past the last added slice.
                        if (tmpCount >= 900)
                            break;

                        ChartDataSeries csTempDataSeries = new ChartDataSeries();
                        unsortedCategory = drInnerDataRow[innerDataField].ToString();
                        if (string.IsNullOrEmpty(unsortedCategory))
                        {
                            unsortedCategory = "(unknown)";
                        }
                        distinctCategory = GetFormattedDimensionDataPoint(tmpDTO, null, unsortedCategory).value;
                        csTempDataSeries.name = distinctCategory;
                        csTempDataSeries.measuretype = measureDTO0.MetaData.DataType;
                        DataColumn dataColumnInDataTable = dataTableSorted.Columns[tmpMeasureName];
                        // Each slice holds a single value: the row's measure cell converted to
                        // double and passed through GetChartMeasureDataPoint.
                        csTempDataSeries.data.Add(GetChartMeasureDataPoint(measureDTO0, Helper.ConvertToDouble(drInnerDataRow[dataColumnInDataTable].ToString())));
                        clientDtoResponse.chartData.dataSeries.Add(csTempDataSeries);

                        //Add additional data required for drill-thru
                        DrillThruDP tmpDrillThruDP = new DrillThruDP();
                        tmpDrillThruDP.meId = measureDTO0.MetaDataId;
                        tmpDrillThruDP.cellId = tmpCount.ToString();
                        tmpDrillThruDP.vuDeId = measureDTO0.DetailId;

                        DrillThruDimDP tmpDrillThruDimDP = new DrillThruDimDP();
                        tmpDrillThruDimDP.mdId = tmpDTO.MetaDataId;
                        tmpDrillThruDimDP.mdBId = tmpDTO.MetaDataBin.Id;
                        // Unlike the stacked-bar chart, both the stored value and the CanDrillThru
                        // argument here use the formatted category value rather than the raw one.
                        tmpDrillThruDimDP.val = distinctCategory;
                        tmpDrillThruDimDP.drill = CanDrillThru(dtoRequestView, tmpDTO, distinctCategory, measureDTO0);
                        tmpDrillThruDP.dimDPs.Add(tmpDrillThruDimDP);

                        clientDtoResponse.drillThruDPList.Add(tmpDrillThruDP);
                        tmpCount++;
                    }

                    // Counts every sorted row, including those past the cap. Example: 1000 rows
                    // add 899 slices and leave tmpCount at 900, giving "Only first 900 of 1000".
                    clientDtoResponse.totalRows = dataTableSorted.Rows.Count;
                    if (clientDtoResponse.totalRows > tmpCount)
                    {
                        clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed.", tmpCount, clientDtoResponse.totalRows, WebUtility.HtmlEncode(innerDataField));
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Only the DataSet is disposed here, and only when it had rows.
                    if (dataSet != null)
                    { dataSet.Dispose(); }
                }
            }
            // displayChart becomes true only when at least one slice was added.
            if (clientDtoResponse.chartData.dataSeries.Count > 0)
            {
                clientDtoResponse.displayChart = true;
            }
            return true;
        }
    }
}
