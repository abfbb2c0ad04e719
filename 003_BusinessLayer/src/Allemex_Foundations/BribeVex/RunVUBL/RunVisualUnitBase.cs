/*
 * Static helpers shared by the visual-unit renderers turn raw dimension and measure values into
 * display text, sort keys, filters and HTML fragments. Dimension values can carry a tilde-joined
 * group prefix, and several helpers rely on it: RemoveTildeChar splits it into a sort pair,
 * CanDrillThru matches bins on "GroupNumber~DisplayText", and SortDataTableUsingGroupNumber orders
 * rows by the extracted index. The three percentage helpers look up a grand total in a
 * caller-built dictionary by a composite key, so those keys must be built the same way as the
 * dictionary's. GetSelectFilterClause and GetValidColumnName both treat null, empty and
 * "(unknown)" as the missing-value case. The DataTable helpers return new tables built from Clone
 * and ImportRow, so callers get copies of the selected rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.DataTransferObjects;
using ValtaTo.BusinessLayer.Utils;
using NPOI.POIFS.Properties;
using System.Data.Common;
using System.Text.RegularExpressions;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;

using System.Data;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;


namespace ValtaTo.BusinessLayer.RunVUBL
{
    /// <summary>
    /// Contains the shared Sort Dimension Parameters
    /// </summary>
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// Remove the Tilde char from the member name.
        /// </summary>
        /// <param name="dataPoint"></param>
        /// <param name="dtoVUDetail"></param>
        /// <param name="forcesortindex"></param>
        /// <returns></returns>
        protected static DTO_SortPair GetFormattedDimensionDataPoint(DTO_VisualUnitDetail dtoVUDetail
                                                                    , string dataColumn
                                                                    , string dataPoint
                                                                    , bool removeTildeChar
                                                                    , bool isExport
                                                                    , long? forcesortindex = null, bool isFormatting = false)
        {
            // DimTime values are formatted as DateTime below, but the DimNumber check later reads
            // the unmapped MetaData.DataType.
            var dataType = (dtoVUDetail.MetaData.DataType == HLDataType.DimTime) ? HLDataType.DateTime : dtoVUDetail.MetaData.DataType;

            string formatedDataPoint = dataPoint;
            long? sortIndex = null;
            // Export output keeps the raw string; on-screen output goes through
            // Helper.FormatDisplayString with a width of 80 and "..." only when isFormatting is
            // set.
            if (!isExport)
            {
                formatedDataPoint = isFormatting ? Helper.FormatDisplayString(dataPoint, 80, "...") : dataPoint;
            }

            DTO_SortPair sp = null;
            // When tilde removal is requested, RemoveTildeChar supplies both the index and the
            // value, and forcesortindex is then ignored; a null result falls through to the plain
            // pair below.
            if (removeTildeChar)
            {
                sp = RunVUHelper.RemoveTildeChar(formatedDataPoint);
            }
            if (sp == null)
            {
                sp = new DTO_SortPair();
                // sortIndex is never assigned, so the index is forcesortindex when given and null
                // otherwise.
                sp.index = forcesortindex.HasValue ? forcesortindex : sortIndex;
                sp.value = formatedDataPoint;
            }

            // Numeric text is reformatted by data type. For example, "1500" with an Int type is
            // passed to GetFormattedDataPoint, while "0" with a Decimal type stays "0" because
            // zero is only reformatted for Int. DimNumber values are never reformatted.
            if (!String.IsNullOrEmpty(sp.value) && Decimal.TryParse(sp.value, out decimal isNumber))
            {
                double db = 0;
                db = Convert.ToDouble(sp.value);
                if ((db != 0 || dataType == HLDataType.Int) && dtoVUDetail.MetaData.DataType != HLDataType.DimNumber)
                    sp.value = RunVUHelper.GetFormattedDataPoint(dataType, db, true, false);

            }

            return sp;
        }

        /// <summary>
        /// Checks if can do drill through
        /// </summary>
        /// <param name="vu"></param>
        /// <param name="dtoVUDetailDim"></param>
        /// <param name="dimDataPoint"></param>
        /// <returns></returns>
        protected static int CanDrillThru(DTO_VisualUnit vu, DTO_VisualUnitDetail dtoVUDetailDim, string dimDataPoint, DTO_VisualUnitDetail measurehandle)
        {
            // Returns 0 or 1 rather than a bool because the result is stored in
            // DrillThruDimDP.drill. Drill-through is blocked for the whole visual unit when
            // AllowDrillThru is "N" or the measure's fact table is computed.
            if (vu.AllowDrillThru == "N" || (measurehandle != null && Helper.IsComputed(measurehandle.FactTableName)))
                return 0;

            //Default 1 = true
            int blnCanDrillThru = 1;

            // Without a dimension or a data point there is no bin to consult, so the default of 1
            // stands.
            if (dtoVUDetailDim == null || String.IsNullOrEmpty(dimDataPoint))
                return blnCanDrillThru;

            if (dtoVUDetailDim.MetaDataBin.BinDetail != null)
            {
                // Bin rows are matched on the tilde form of the data point. For example, group 3
                // with text "High" matches "3~High". When no bin row matches, the default of 1 is
                // kept.
                DTO_MetaDataBinDetail bd = dtoVUDetailDim.MetaDataBin.BinDetail.Where(x => x.GroupNumber.ToString() + "~" + x.DisplayText == dimDataPoint).FirstOrDefault();
                if (bd != null)
                {
                    blnCanDrillThru = bd.CanDrillThru == "Y" ? 1 : 0;
                }
            }

            return blnCanDrillThru;
        }

        /// <summary>
        /// Gets the percentage
        /// </summary>
        /// <param name="dictionaryGrandTotal"></param>
        /// <param name="dtoMeasure"></param>
        /// <param name="dataPoint"></param>
        /// <returns></returns>
        protected static string GetPercentageValue(Dictionary<string, double> dictionaryGrandTotal
                                                   , DTO_VisualUnitDetail dtoMeasure
                                                   , double dataPoint
                                                    , bool showzero)
        {
            // The double negation also returns "" for NaN, since NaN is neither below nor above
            // zero.
            if (!showzero)
                if (!(dataPoint < 0) && !(dataPoint > 0))
                    return "";

            string percentdataPoint = string.Empty;
            // Only the PCT aggregate produces a suffix; every other aggregate returns an empty
            // string.
            if (dtoMeasure.AggregateFunction == HLAggregateFunction.PCT)
            {
                // Row-level grand totals are keyed by MetaDataId followed by the aggregate name
                // from GetAggregateFunctionName_ext, so the caller's dictionary must use the same
                // key.
                string mdIdAggFunctionname = string.Format("{0}{1}"
                                                            , dtoMeasure.MetaDataId
                                                            , RunVUHelper.GetAggregateFunctionName_ext(dtoMeasure.AggregateFunction, "_", ""));

                if (dictionaryGrandTotal.ContainsKey(mdIdAggFunctionname))
                {
                    // Worked example: dataPoint 25 with a grand total of 200 gives 12.5, formatted
                    // "F" as "12.50" and returned as " (12.50%)".
                    double pctg = dataPoint * 100 / dictionaryGrandTotal[mdIdAggFunctionname];
                    pctg = Helper.ConvertToDouble(pctg.ToString());
                    percentdataPoint = pctg.ToString("F");//convert to 2 decimal places
                    percentdataPoint = string.Format(" ({0}%)", percentdataPoint);
                }
                else
                {
                    // A missing grand total is shown as zero percent rather than left blank.
                    percentdataPoint = string.Format(" (0%)");
                }
            }
            return percentdataPoint;
        }

        /// <summary>
        /// Gets the percentage
        /// </summary>
        /// <param name="dictionaryGrandTotal"></param>
        /// <param name="dtoMeasure"></param>
        /// <param name="dataPoint"></param>
        /// <returns></returns>
        protected static string GetPercentageValue(Dictionary<string, double> dictionaryGrandTotal
                                                   , DTO_VisualUnitDetail dtoMeasure
                                                   , double dataPoint
                                                   , string distinctColValue
                                                    , bool showzero)
        {
            if (!showzero)
                if (!(dataPoint < 0) && !(dataPoint > 0))
                    return "";

            string percentdataPoint = string.Empty;
            if (dtoMeasure.AggregateFunction == HLAggregateFunction.PCT)
            {
                // Keyed per distinct column value, in the form
                // "{distinctColValue}_{MetaDataId}_{AggregateFunction}", so each column's share is
                // taken against that column's own total.
                string mdIdAggFunctionname = string.Format("{0}_{1}_{2}", distinctColValue, dtoMeasure.MetaDataId, dtoMeasure.AggregateFunction.ToString());
                if (dictionaryGrandTotal.ContainsKey(mdIdAggFunctionname))
                {
                    double pctg = dataPoint * 100 / dictionaryGrandTotal[mdIdAggFunctionname];
                    pctg = Helper.ConvertToDouble(pctg.ToString());
                    percentdataPoint = pctg.ToString("F");//convert to 2 decimal places
                    percentdataPoint = string.Format(" ({0}%)", percentdataPoint);
                }
                else
                {
                    percentdataPoint = string.Format(" (0%)");
                }
            }
            return percentdataPoint;
        }

        /// <summary>
        /// Sorts the Data Table
        /// </summary>
        /// <param name="tableToBeSorted"></param>
        /// <param name="sortColumn"></param>
        protected static DataTable SortDataTable(DataTable tableToBeSorted, string sortColumn)
        {
            // An empty filter makes Select return every row, so this overload only reorders.
            return SortDataTable(tableToBeSorted, sortColumn, "");
        }

        protected static DataTable SortDataTable(DataTable tableToBeSorted, string sortColumn, string filterExpression)
        {
            // Clone copies the schema without rows, and ImportRow then adds the selected rows in
            // sort order, leaving the input table unchanged.
            DataTable dtSorted = tableToBeSorted.Clone();

            DataRow[] sortedRows = tableToBeSorted.Select(filterExpression, sortColumn);
            foreach (DataRow dr in sortedRows)
            {
                dtSorted.ImportRow(dr);
            }
            return dtSorted;
        }
        /// <summary>
        /// Orders rows by the group number held before the tilde instead of by the text, so binned
        /// values keep their bin order rather than alphabetical order.
        /// </summary>
        protected static DataTable SortDataTableUsingGroupNumber(DataTable tableToBeSorted, string sortColumn, string filterExpression)
        {
            string sortIndex = "__tmp_sortindex__";
            // The temporary column is added to the caller's table and removed again before
            // returning, so the caller's schema ends up as it was.
            tableToBeSorted.Columns.Add(sortIndex, typeof(int));
            foreach (DataRow dr in tableToBeSorted.Select(filterExpression))
            {
                DTO_SortPair formattedValue = RunVUHelper.RemoveTildeChar(dr[sortColumn].ToString());
                // Values without a group index get Int32.MinValue and so sort ahead of all indexed
                // values.
                dr[sortIndex] = (formattedValue.index == null ? Int32.MinValue : formattedValue.index);
            }
            // Rows are captured before the temporary column is dropped, and the clone is taken
            // after the drop, so the returned table does not contain the helper column.
            DataRow[] sortedRows = tableToBeSorted.Select(filterExpression, sortIndex + " ASC");
            tableToBeSorted.Columns.Remove(sortIndex);

            DataTable dtSorted = tableToBeSorted.Clone();
            foreach (DataRow dr in sortedRows)
            {
                dtSorted.ImportRow(dr);
            }
            return dtSorted;

        }

        /// <summary>
        /// Builds the drill-through payload for a totals cell; with visualUnitId 42 the cellId is
        /// "42_-1_-1".
        /// </summary>
        private static DrillThruDP GetDrillThruDPForTotals(int visualUnitId, DTO_VisualUnitDetail dtoMeasure, List<DrillThruDimDP> drillThruDimDP)
        {
            DrillThruDP drillThruDP = new DrillThruDP();
            drillThruDP.vuDeId = dtoMeasure.DetailId;
            drillThruDP.meId = dtoMeasure.MetaDataId;
            drillThruDP.dimDPs = drillThruDimDP;
            drillThruDP.cellId = String.Format("{0}_{1}_{2}", visualUnitId, -1, -1);
            return drillThruDP;
        }
        private static DrillThruDimDP GetDrillThruDimDPForTotal(DTO_VisualUnitDetail dtoVUDetailAxis
                                                                        , string value, DTO_VisualUnit dtoVisualUnit, string dimensionDataPoint, DTO_VisualUnitDetail dtoMeasure)
        {
            DrillThruDimDP dimDP = new DrillThruDimDP();
            dimDP.mdId = dtoVUDetailAxis.MetaDataId;
            dimDP.mdBId = dtoVUDetailAxis.MetaDataBin.Id;
            dimDP.val = value;
            // The drill flag is computed from dimensionDataPoint, which may be the tilde form used
            // for bin matching, while val carries the value sent with the request.
            dimDP.drill = CanDrillThru(dtoVisualUnit, dtoVUDetailAxis, dimensionDataPoint, dtoMeasure);

            return dimDP;
        }

        /// <summary>
        /// Returns an empty string when the visual unit has no X-axis dimension, so no paging bar
        /// is drawn.
        /// </summary>
        protected static string GetPagingDisplay(
            DTO_VisualUnit dtoVisualUnit,
            int visualUnitId,
            int pageSize,
            int pageNumber,
            int totalRows,
            String singlemeasuredisplay = "")
        {
            StringBuilder sb = new StringBuilder();
            // Image paths for the pager buttons are built from the NodeAppBaseUrl setting.
            string nodeAppBaseUrl = Helper.GetNodeConfigurationAppSetting(AppSetting.NodeAppBaseUrl);

            if (dtoVisualUnit.XAxisList.Count > 0)
            {
                sb.AppendFormat("<div id='vu_paging_wrapper_{0}' class='vu-paging-wrapper'>", visualUnitId);
                sb.AppendFormat("<div class='left'>{0}</div>", (!string.IsNullOrEmpty(singlemeasuredisplay) ? "Measure Name: " + singlemeasuredisplay : ""));

                sb.AppendFormat("<div class='right'>");
                // The threshold of 10 matches the default selected page size below, so pager
                // controls appear only when more than one default page exists.
                if (totalRows > 10)
                {

                    sb.AppendFormat("        <img src=" + String.Format("{0}/images/first.png", nodeAppBaseUrl) + " title='First' class='first'/> ");
                    sb.AppendFormat("        <img src=" + String.Format("{0}/images/prev.png", nodeAppBaseUrl) + " title='Previous' class='prev'/> ");
                    // The page display span and the gotoPage select are emitted empty.
                    sb.AppendFormat("        <span class='pagedisplay'></span> <!-- this can be any element, including an input --> ");
                    sb.AppendFormat("        <img src=" + String.Format("{0}/images/next.png", nodeAppBaseUrl) + " title='Next' class='next'/>");
                    sb.AppendFormat("        <img src=" + String.Format("{0}/images/last.png", nodeAppBaseUrl) + " title='Last' class='last'/> ");

                    sb.AppendFormat("        <select class='pagesize' title='Select page size'> ");
                    sb.AppendFormat("            <option selected='selected' value='10'>10</option>");
                    sb.AppendFormat("            <option value='20'>20</option> ");
                    sb.AppendFormat("            <option value='30'>30</option> ");
                    sb.AppendFormat("            <option value='40'>40</option> ");
                    sb.AppendFormat("            <option value='100'>100</option> ");
                    sb.AppendFormat("            <option value='200'>200</option> ");
                    sb.AppendFormat("            <option value='all'>All Rows</option> ");
                    sb.AppendFormat("        </select>  ");

                    sb.AppendFormat("        <select class='gotoPage' title='Select page number'></select>");
                }
                else
                {
                    // Small result sets get a plain count instead, e.g. "1 row" or "7 rows".
                    sb.AppendFormat("<span class='padding-left-largest'>{0} {1}</span>", totalRows, (totalRows == 1 ? "row" : "rows"));
                }

                sb.Append("</div>");

                sb.Append("</div>");
                sb.Append("<div class='clear-both'></div>");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Each row of the sorted column table is one column value for the organizer, so more than
        /// 366 rows (exactly 366 is allowed) aborts building the layout.
        /// </summary>
        private static void CheckIfColumnsExceedsLimit(DataTable dtColumnDataSorted, string yAxisFieldName)
        {
            int numberOfColumnsLimit = 366;
            if (dtColumnDataSorted.Rows.Count > numberOfColumnsLimit)
            {
                var ex = new Exception("The report configuration has too many columns to load");
                // The user-facing explanation travels in Exception.Data under the columnLimit key,
                // separate from the generic exception message.
                ex.Data[columnLimit] = "The total number of values for organizer '" + yAxisFieldName + "' is more than " + numberOfColumnsLimit + ". Please update the filter criteria to narrow down the result.";
                throw ex;

            }
        }

        /// <summary>
        /// Returns only the operator-and-value tail of a DataTable.Select filter expression; the
        /// caller supplies the column name in front of it.
        /// </summary>
        private static string GetSelectFilterClause(string dataPoint)
        {
            try
            {    // check if the string is in the format: 976.20  (i.e all numbers, and a single decimal point)
                // Missing values and the "(unknown)" label both map to " IS NULL", the same cases
                // GetValidColumnName maps to "unknown".
                if (string.IsNullOrEmpty(dataPoint) || dataPoint == "(unknown)")
                {
                    return " IS NULL";
                }
                else
                {
                    string Pattern = @"^\d+\.\d+$";
                    var isFormatMatched = System.Text.RegularExpressions.Regex.IsMatch(dataPoint, Pattern);

                    if (isFormatMatched == false)
                    {
                        // A value containing a tilde is tried against the listed exact date
                        // formats; on a match it becomes a lower-bound date literal in the # form
                        // that DataTable expressions use.
                        if (new Regex("~").IsMatch(dataPoint))
                        {
                            string[] acceptedFormats = {"MM/dd/yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "MM-dd-yyyy", "dd-MM-yyyy",
                                                        "yyyy/MM/dd", "yyyyMMdd", "ddMMyyyy", "MMddyyyy" };
                            DateTime bindtime;
                            if (DateTime.TryParseExact(dataPoint, acceptedFormats, null, System.Globalization.DateTimeStyles.None, out bindtime))
                            {
                                return string.Format(" >= #{0}#", bindtime.ToString("MM/dd/yyyy"));
                            }
                        }

                        // Any other text is compared as a quoted string after Helper.Replace with
                        // ReplaceType.SingleQuote, e.g. " = 'North'".
                        return string.Format(" = '{0}'", Helper.Replace(dataPoint, ReplaceType.SingleQuote));

                    }
                }
                // Decimal-looking values such as "976.20" also reach this point and are compared
                // as the quoted text " = '976.20'".
                return string.Format(" = '{0}'", Helper.Replace(dataPoint, ReplaceType.SingleQuote));
            }
            catch (Exception ex)
            {
                // Errors are logged through ErrorHandler and then passed on to the caller.
                ErrorHandler.AppHandleError(ex, "exception in GetSelectFilterClause");
                throw ex;
            }
        }

        /// <summary>
        /// Gives missing or "(unknown)" values the fixed name "unknown" so they can serve as a
        /// column name; every other name is returned unchanged.
        /// </summary>
        protected static string GetValidColumnName(string columnName)
        {
            string constantUnknownName = "unknown"; // must not have space, part of bin fix

            string formattedColumnName = columnName;
            if (string.IsNullOrEmpty(columnName) || columnName == "(unknown)")
            {
                formattedColumnName = constantUnknownName;
            }

            return formattedColumnName;
        }

        /// <summary>
        /// Gets the percentage for the columns
        /// </summary>
        /// <param name="dicGrandTotalColumns"></param>
        /// <param name="dtoMeasure"></param>
        /// <param name="dataPoint"></param>
        /// <param name="distinctColValue"></param>
        /// <returns></returns>
        protected static string GetPercentageValueColumns(Dictionary<string, double> dicGrandTotalColumns
                                                            , DTO_VisualUnitDetail dtoMeasure
                                                            , double dataPoint
                                                            , string distinctColValue
                                                            , bool showzero)
        {
            if (!showzero)
                if (!(dataPoint < 0) && !(dataPoint > 0))
                    return "";

            string percentdataPoint = string.Empty;
            if (dtoMeasure.AggregateFunction == HLAggregateFunction.PCT)
            {
                // Uses the same key shape as the per-column overload of GetPercentageValue, so
                // both can read one dictionary of column totals.
                string mdIdAggFunctionname = string.Format("{0}_{1}_{2}", distinctColValue, dtoMeasure.MetaDataId, dtoMeasure.AggregateFunction);
                if (dicGrandTotalColumns.ContainsKey(mdIdAggFunctionname))
                {
                    // Worked example: dataPoint 30 against a column total of 120 gives "
                    // (25.00%)".
                    double pctg = dataPoint * 100 / dicGrandTotalColumns[mdIdAggFunctionname];
                    pctg = Helper.ConvertToDouble(pctg.ToString());
                    percentdataPoint = pctg.ToString("F");//convert to 2 decimal places
                    percentdataPoint = string.Format(" ({0}%)", percentdataPoint);
                }
                else
                {
                    percentdataPoint = string.Format(" (0%)");
                }

            }
            return percentdataPoint;
        }
        public static int EnableHeatmap()
        {
            try
            {
                // The setting is read with a default of "no" and cast to bool; a failing read or
                // cast is logged and treated as disabled.
                var enableHeatmap = (bool)AppSettingBL.GetAppSettingValue("Heatmap", "no");

                if (enableHeatmap) return 1;
            }
            catch(Exception ex)
            { ErrorHandler.UIHandleError(ex, "--enable heatmap--");}
            // Returns 1 when enabled and -1 otherwise, not 0.
            return -1;
            
        }


        /// <summary>
        /// Table-style viewers allow switching only for these axis layouts: one X with one Y, two X
        /// or two Y alone, and one X with two Y or two X with one Y. For example, a Grid with three
        /// X and no Y axis returns false.
        /// </summary>
        protected static bool IsChartSwitchAllowed(DTO_VisualUnit dtoVisualUnit, VisualUnitViewerType viewerType)
        {
            if ((viewerType == VisualUnitViewerType.Grid
                || viewerType == VisualUnitViewerType.Table
                || viewerType == VisualUnitViewerType.Heatmap
                || viewerType == VisualUnitViewerType.Crosstab
                || viewerType == VisualUnitViewerType.Schedule
                || viewerType == VisualUnitViewerType.Kanban)
                && ((dtoVisualUnit.XAxisList.Count == 1 && dtoVisualUnit.YAxisList.Count == 1)
                        || (dtoVisualUnit.XAxisList.Count == 2 && dtoVisualUnit.YAxisList.Count == 0)
                        || (dtoVisualUnit.XAxisList.Count == 0 && dtoVisualUnit.YAxisList.Count == 2)
                        || (dtoVisualUnit.XAxisList.Count == 1 && dtoVisualUnit.YAxisList.Count == 2)
                        || (dtoVisualUnit.XAxisList.Count == 2 && dtoVisualUnit.YAxisList.Count == 1)))
            {
                return true;
            }
            else if (viewerType == VisualUnitViewerType.AdvanceGrid)
            {
                return true;
            }

            return false;
        }

        protected static string GetChartSwitchContent(bool isParams, DTO_VisualUnit dtoVisualUnit, int visualUnitId,
                                DTO_ChartSwitch chartSwitch, VisualUnitViewerType viewerType)
        {
            StringBuilder content = new StringBuilder();

            // AdvanceGrid lists its measures, while other viewers list X-axis dimensions first and
            // then Y-axis dimensions. Every BuildChartSwitchContent call appends to the same
            // builder, passed by ref, so rows come out in list order inside one table.
            if (viewerType == VisualUnitViewerType.AdvanceGrid)
            {
                content.Append("<table class='vu-chart-switch'>");
                foreach (var item in dtoVisualUnit.MeasureList)
                {
                    BuildChartSwitchContent(ref content, isParams, dtoVisualUnit, visualUnitId, chartSwitch, viewerType, item);
                }
                content.Append("</table>");
            }
            else if (dtoVisualUnit.XAxisList.Count > 0 || dtoVisualUnit.YAxisList.Count > 0)
            {
                content.Append("<table class='vu-chart-switch'>");

                foreach (var item in dtoVisualUnit.XAxisList)
                {
                    BuildChartSwitchContent(ref content, isParams, dtoVisualUnit, visualUnitId, chartSwitch, viewerType, item);
                }

                foreach (var item in dtoVisualUnit.YAxisList)
                {
                    BuildChartSwitchContent(ref content, isParams, dtoVisualUnit, visualUnitId, chartSwitch, viewerType, item);
                }
                content.Append("</table>");

            }
            else
            {
                // Non-AdvanceGrid viewers with neither X nor Y dimensions get a message div
                // instead of a table.
                content.Append("<div class='vu-chart-switch'>No dimensions found.</div>");
            }

            return content.ToString();
        }
        /// <summary>
        /// Returns true for the same six viewer types that open the first branch of
        /// IsChartSwitchAllowed.
        /// </summary>
        protected static bool IsViewTypeChart(VisualUnitViewerType viewerType)
        {
            if (viewerType == VisualUnitViewerType.Grid
                || viewerType == VisualUnitViewerType.Table
                || viewerType == VisualUnitViewerType.Heatmap
                || viewerType == VisualUnitViewerType.Crosstab
                || viewerType == VisualUnitViewerType.Kanban
                || viewerType == VisualUnitViewerType.Schedule)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// //check if the date time is zero. This is used to hide 
        ///the zero point to be displayed as 12 am in chart.
        /// </summary>
        public static bool isDimDataPointZero(string dimDataPoint)
        {
            // A single "0" or "-" counts as zero; an empty string fails every check below and
            // returns false.
            if (dimDataPoint.Length == 1)
            {
                if (dimDataPoint[0] == '0' || dimDataPoint[0] == '-')
                {
                    return true;
                }
            }
            // Also matches the formatted zero forms "$0.00" and "0 day".
            if (dimDataPoint == "$0.00")
            {
                return true;
            }
            if (dimDataPoint == "0 day")
            {
                return true;
            }

            // Values wrapped in span markup are judged by the text before the first '<'; for
            // example "0<span class='x'>h</span>" returns true.
            if (dimDataPoint.Contains("span"))
            {
                var separate = dimDataPoint.Split('<');
                if (separate[0] == "0")
                {
                    return true;
                }

            }
            return false;

        }
    }
}
