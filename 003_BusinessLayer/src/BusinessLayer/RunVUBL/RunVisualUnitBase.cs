/*
 * Fills a chart response for a bar chart with one dimension and one measure. The dimension comes
 * from either the X or the Y axis list. The result rows are ordered by the requested or the
 * "smart" sort, then walked up to a fixed cap. Each row yields an x category, a series value and a
 * drill-through point at the same index, and the response records the total row count plus a
 * message when rows were cut off. The class also exposes a static id chain in binHierarchy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ValtaTo.DataTransferObjects;
using System.Dynamic;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using Newtonsoft.Json;
using System.Security.Cryptography;
using HtmlAgilityPack;
using ValtaTo.BusinessLayer.Utils;
using System.Data.Common;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        #region "Chart_Bar_1xor1y_1_ormore_measures"
        /// <summary>
        /// Assumes the first table of VisualUnitData holds the results, that MeasureList is
        /// non-empty and that the chosen axis list has an entry; otherwise the indexing throws.
        /// Only MeasureList[0] is plotted. The method returns true once it finishes.
        /// </summary>
        protected static bool Chart_Bar_1xor1y_1_ormore_measures(List<DTO_VisualUnitDetail> dtoVUDetail_xList, List<DTO_VisualUnitDetail> dtoVUDetail_yList, FoundationsRequest.RunVisualUnitChart clientDtoRequest, FoundationsResponse.RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit, ChartVariationType chartVariationType, DTO_ChartSwitch chartSwitch, DTO_ChartSettings chartSettings,VisualUnitViewerType vuViewerType)
        {
            //
            // Header is the measure
            // The result data in 2 column X,Y is drawn as a bar chart
            //

            // get the result dataset returned from the server
            var ds = responseRunVisualUnit.VisualUnitData;
            var vu_updated = responseRunVisualUnit.VisualUnit;

            DTO_VisualUnitDetail vu_updated_xAxis = null;
            // The dimension is XAxisList[0] when there is exactly one X entry, otherwise
            // YAxisList[0], which covers a layout with the dimension on the vertical axis.
            DTO_VisualUnitDetail vu_updated_yAxis = vu_updated.MeasureList[0];

            var dataTable = ds.Tables[0];
            string xAxisMetadata = string.Empty;

            // 1-dim 1-measure
            if (vu_updated.XAxisList.Count == 1)
            {
                vu_updated_xAxis = vu_updated.XAxisList[0];
            }
            else
            {
                vu_updated_xAxis = vu_updated.YAxisList[0];
            }

            // The binned field name serves both as the DataTable column read for categories and as
            // the x-axis title, so the column names must match it.
            xAxisMetadata = GetBinnedFieldName(vu_updated_xAxis);
            clientDtoResponse.chartData.xAxis.title = xAxisMetadata;

            DataTable dt = null;

            // Check if the FE has provided a specific sor order request
            if (chartSettings.ChartSortOrder != SortOrder.Smart)
            {
                // The sort expression is the formatted measure label followed by the direction
                // from GetSortOrder. Values are read later through the raw aggregated column name,
                // so the two names refer to separate columns.
                dt = SortDataTable(dataTable, string.Format("{0} {1}",
                    RunVUHelper.GetFormattedMeasureName(vu_updated_yAxis),
                    GetSortOrder(SortOrderViewType.NumberDesc, vu_updated_xAxis, vu_updated_xAxis.MetaData.DataType, chartSettings)));

            }
            else // Smart sort order
            {
                dt = SmartSortDataTable(dataTable, vu_updated, vu_updated_xAxis, chartSettings);
            }

            int rowCounter = 1;
            string xValue = string.Empty;
            string xDispValue = string.Empty;
            String aggregatedMeasureName = GetRawAggregratedMeasureName(vu_updated_yAxis);

            //
            // If drag direction is vertical, the YAxis would have more than entry
            //
            clientDtoResponse.chartData.yAxis.title = RunVUHelper.GetFormattedMeasureName(vu_updated_yAxis);

            FoundationsResponse.ChartDataSeries chartDataSeries = new FoundationsResponse.ChartDataSeries();
            chartDataSeries.name = RunVUHelper.GetFormattedMeasureName(vu_updated_yAxis);
            chartDataSeries.measuretype = vu_updated_yAxis.MetaData.DataType;

            rowCounter = 1;
            // rowCounter starts at 1 and the loop stops when it reaches 900, so at most 899 bars
            // are plotted. For example, 1200 rows give 899 categories and a truncation message.
            foreach (DataRow r in dt.Rows)
            {
                if (rowCounter >= 900)
                    break;

                xValue = r[xAxisMetadata].ToString();
                // A null DBNull value converts to "", so missing dimension values become
                // "(unknown)" before formatting.
                if (string.IsNullOrEmpty(xValue))
                {
                    xValue = "(unknown)";
                }
                // The formatted text is used for the category and for the drill value, while
                // CanDrillThru receives the raw xValue.
                xDispValue = GetFormattedDimensionDataPoint(vu_updated_xAxis, null, xValue).value;

                //
                // xDispValue might contain Team Name
                //
                clientDtoResponse.chartData.xAxis.category.Add(xDispValue);

                // Get the measure value
                var aggrMeasure = dt.Columns[aggregatedMeasureName];
                var nyValue = GetChartMeasureDataPoint(vu_updated_yAxis, (r[aggrMeasure].ToString().ConvertToDouble()));
                chartDataSeries.data.Add(nyValue);

                var drillThruDP = new FoundationsResponse.DrillThruDP();
                drillThruDP.meId = vu_updated_yAxis.MetaDataId;
                // Column 0 and the 1-based row counter, so the first bar is "0_1". The point is
                // appended in step with its category and data value, keeping all three lists
                // aligned by index.
                drillThruDP.cellId = String.Format("{0}_{1}", 0, rowCounter);
                drillThruDP.vuDeId = vu_updated_yAxis.DetailId;

                var DrillThruDimDP = new FoundationsResponse.DrillThruDimDP();
                DrillThruDimDP.mdId = vu_updated_xAxis.MetaDataId;
                DrillThruDimDP.mdBId = vu_updated_xAxis.MetaDataBin.Id;
                DrillThruDimDP.val = xDispValue;
                DrillThruDimDP.drill = CanDrillThru(vu_updated, vu_updated_xAxis, xValue, vu_updated_yAxis);
                drillThruDP.dimDPs.Add(DrillThruDimDP);

                clientDtoResponse.drillThruDPList.Add(drillThruDP);
                rowCounter++;
            }
            clientDtoResponse.totalRows = dt.Rows.Count;

            // rowCounter - 1 is the number of rows emitted, so the message appears only when the
            // cap cut rows off.
            if (clientDtoResponse.totalRows > rowCounter - 1)
            {
                clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed.", rowCounter - 1, clientDtoResponse.totalRows, xAxisMetadata);
            }

            clientDtoResponse.chartData.dataSeries.Add(chartDataSeries);
            return true;

        }

        #endregion
        /// <summary>
        /// A single process-wide instance in which each key maps to exactly one next id, forming
        /// the chain 40050 → 40060 → 40100 → 40080 → 40110 → 40115 → 40117. 40117 has no entry, so
        /// a walk along the chain stops there.
        /// </summary>
        public static Dictionary<int, int> binHierarchy = new Dictionary<int, int>
        {
            { 40050, 40060 },
            { 40060, 40100 },
            { 40100, 40080 },
            { 40080, 40110 },
            { 40110, 40115 },
            { 40115, 40117 }
        };
    }
}
