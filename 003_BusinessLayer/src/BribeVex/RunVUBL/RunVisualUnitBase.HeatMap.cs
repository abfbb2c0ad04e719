/*
 * Builds heat-map chart data for a visual unit run from the first table of its result set. It
 * picks the first X or Y axis field whose binned name contains "county", sorts the rows by that
 * field, and adds one named series value and one drill-through point per row. If a filter on a
 * "state" field exists, its display text becomes a quoted list that is passed to HeatmapBL to look
 * up a display name for each key. It then derives four range thresholds from the minimum, average
 * and maximum series values. It returns false only when there are rows but no county axis.
 */
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace ValtaTo.BusinessLayer.RunVUBL
{

    public partial class RunVisualUnitBase
    {
        private static bool RunVisualUnitChart_HeatMap(ValtaTo.BusinessLayer.Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest, ValtaTo.BusinessLayer.Utils.FoundationsResponse.RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit)
        {
            DataSet dsOutput = responseRunVisualUnit.VisualUnitData;
            DTO_VisualUnit runVisualUnit = responseRunVisualUnit.VisualUnit;

            if (ValtaTo.Utilities.Helper.GetDataSetRowCount(dsOutput) > 0)
            {
                DataTable dataTableOutput = dsOutput.Tables[0];

                // Only the first measure is read, and it must exist once rows are present.
                DTO_VisualUnitDetail vuDetail = runVisualUnit.MeasureList[0]; // expect only one measure for heatmap
                string measureName = GetRawAggregratedMeasureName(vuDetail);

                string state = "";
                // If several filter fields contain "state", the last one wins. For example, the
                // display text "Include any of [A; B]" becomes "'A','B'".
                foreach (DTO_VisualUnitDetail vuDetailFilter in runVisualUnit.FilterableList)
                {
                    if (vuDetailFilter.MetaData.FieldName.ToLower().Contains("state"))
                        state = vuDetailFilter.FilterDisplayText.Replace("Include any of [", "'").Replace("; ", "','").Replace("]", "'");
                }

                int xLen = runVisualUnit.XAxisList.Count;
                int yLen = runVisualUnit.YAxisList.Count;
                string fieldName = string.Empty;
                DTO_VisualUnitDetail visualUnitDetail = null;
                // X and Y axes are scanned as one index range, X first. With 2 X entries and 1 Y
                // entry, i = 2 maps to YAxisList[0]. fieldName keeps the matched binned name,
                // which then serves as the axis title, the sort column and the row key.
                for (int i = 0; i < runVisualUnit.XAxisList.Count + runVisualUnit.YAxisList.Count; i++)
                {
                    fieldName = i < xLen ? GetBinnedFieldName(runVisualUnit.XAxisList[i]) : GetBinnedFieldName(runVisualUnit.YAxisList[i - xLen]);
                    if (fieldName.ToLower().Contains("county"))
                    {
                        visualUnitDetail = i < xLen ? runVisualUnit.XAxisList[i] : runVisualUnit.YAxisList[i - xLen];
                        break;
                    }
                }

                // Without a county dimension the method stops here, leaving the response
                // untouched.
                if (visualUnitDetail == null)
                    return false;

                clientDtoResponse.chartData.xAxis.title = fieldName;
                clientDtoResponse.chartData.yAxis.title = Utils.RunVUHelper.GetFormattedMeasureName(vuDetail);

                // the heat map always displays sorted by fips
                DataTable datatableSortedByFips = SortDataTable(dataTableOutput, string.Format("{0} {1}", fieldName, GetSortOrder(Helper.SortOrderViewType.TopTen, visualUnitDetail, Helper.HLDataType.VarChar)));
                IDictionary<string, string> dictionaryFipsName = HeatmapBL.GetFIPSforHeatmap(state);
                int cellId = 1;
                string fipsMapKey = string.Empty; string fipsMapName = string.Empty; string dimensionDatapoint = string.Empty;
                // These hold the running extremes and the sum of the series values, updated for
                // each row in the loop below.
                double maxMeasure = 0, minMeasure = 99999, avgMeasure = 0;
                List<double> rangeList = new List<double>();

                foreach (DataRow dr in datatableSortedByFips.Rows)
                {
                    HeatMapDataSeries heatMapDataSeries = new HeatMapDataSeries();
                    fipsMapKey = dr[fieldName].ToString();
                    // Keys missing from the lookup are shown as "(unknown)" but still produce a
                    // series entry and a drill point.
                    bool isFipsFound = dictionaryFipsName.TryGetValue(fipsMapKey, out fipsMapName);
                    if (!isFipsFound)
                    {
                        fipsMapName = "(unknown)";
                    }

                    heatMapDataSeries.name = fipsMapName;

                    DataColumn colMeasure = datatableSortedByFips.Columns[measureName]; // column that contains your target variable                                  

                    heatMapDataSeries.value = GetChartMeasureDataPoint(vuDetail, Utilities.Helper.ConvertToDouble(dr[colMeasure].ToString()));
                    clientDtoResponse.chartData.heatmapJSON.Add(heatMapDataSeries);

                    // fipsMapName is reused here, so the drill-through value is the formatted
                    // dimension value of the raw key, not the looked-up name.
                    fipsMapName = GetFormattedDimensionDataPoint(visualUnitDetail, null, fipsMapKey).value;

                    DrillThruDP drillThru = new DrillThruDP();
                    drillThru.meId = vuDetail.MetaDataId;
                    // cellId starts at 1 and follows the sorted row order, so each drill point
                    // lines up with the series entry added for the same row.
                    drillThru.cellId = cellId.ToString();
                    drillThru.vuDeId = vuDetail.DetailId;
                    DrillThruDimDP drillThruDimDP = new DrillThruDimDP();
                    drillThruDimDP.mdId = visualUnitDetail.MetaDataId;
                    drillThruDimDP.mdBId = visualUnitDetail.MetaDataBin.Id;
                    drillThruDimDP.val = fipsMapName;
                    drillThruDimDP.drill = CanDrillThru(runVisualUnit, visualUnitDetail, fipsMapName, vuDetail);

                    drillThru.dimDPs.Add(drillThruDimDP);
                    clientDtoResponse.drillThruDPList.Add(drillThru);
                    cellId++;

                    if (maxMeasure < heatMapDataSeries.value) maxMeasure = heatMapDataSeries.value;
                    if (minMeasure > heatMapDataSeries.value) minMeasure = heatMapDataSeries.value;
                    avgMeasure += heatMapDataSeries.value;
                }

                // get range and add to response dto

                clientDtoResponse.totalRows = datatableSortedByFips.Rows.Count;
                // Dividing turns the running sum into the mean over all rows.
                avgMeasure /= datatableSortedByFips.Rows.Count;

                // The thresholds, in order, are min + 3, the midpoint of min and avg, avg, and the
                // midpoint of avg and max. For example, min 10, avg 20 and max 40 give 13, 15, 20
                // and 30.
                rangeList.Add(minMeasure + 3);
                rangeList.Add((minMeasure + avgMeasure) / 2);
                rangeList.Add(avgMeasure);
                rangeList.Add((avgMeasure + maxMeasure) / 2);
                clientDtoResponse.heatmapRange = rangeList;
            }

            // The display flags are set only when at least one series entry exists, yet the method
            // still returns true when there were no rows.
            if (clientDtoResponse.chartData.heatmapJSON.Count > 0)
            {
                clientDtoResponse.displayChart = true;
                clientDtoResponse.isHeatmap = true;
            }
            return true;
        }
    }
}
