/*
 * Builds scatter-chart data for a visual unit from its query result, and provides the aggregation
 * and rounding helpers that turn raw DataTable rows into chart values. RunVisualUnitChart_Scatter
 * can swap the two measures and save their new order. It then sorts the first result table and
 * turns each row into a point whose coordinates are the first and second measure values, with one
 * drill-through entry per point. Measure values go through GetChartMeasureDataPoint, which picks a
 * data type and rounds to two decimals. AggregateDataTableMultipleMeasures and AggregateDataTable
 * group rows by an x-axis column, aggregate the measures per group and return a new sorted table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Text.RegularExpressions;
using System.Web;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using Table = System.Data.DataTable;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ValtaTo.BusinessLayer.Utils;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace  ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// Fills clientDtoResponse with one scatter series when the result set has rows and the
        /// variation is Scatter or ScatterPlot. It expects at least two entries in
        /// visualUnit.MeasureList: the first becomes the horizontal coordinate and the second the
        /// vertical one. The method always returns true, and it sets displayChart only when a
        /// series was added.
        /// </summary>
        protected static bool RunVisualUnitChart_Scatter(ValtaTo.BusinessLayer.Utils.FoundationsRequest.RunVisualUnitChart clientDtoRequest, ValtaTo.BusinessLayer.Utils.FoundationsResponse.RunVisualUnitChart clientDtoResponse, Response_RunVisualUnitWithId responseRunVisualUnit, ChartVariationType chartVariationType, DTO_ChartSwitch chartSwitch, DTO_ChartSettings chartSettings, VisualUnitViewerType vuViewerType)
        {

            DataSet vuDataSet = responseRunVisualUnit.VisualUnitData;
            DTO_VisualUnit visualUnit = responseRunVisualUnit.VisualUnit;

            // The swap runs only when the request asks for switched values and there are exactly
            // two measures, so a repeated switch request flips the axes back and forth.
            if (clientDtoRequest.chartSwitch.ApplySwitchValues && visualUnit != null)
            {
                if (visualUnit.MeasureList.Count == 2)
                {
                    var measure1 = visualUnit.MeasureList[0];
                    var measure2 = visualUnit.MeasureList[1];

                    int m1_displayOrder = measure1.DisplayOrder;
                    measure1.DisplayOrder = measure2.DisplayOrder;
                    measure2.DisplayOrder = m1_displayOrder;
                    // Each new display order is saved separately. The in-memory list slot is
                    // replaced only when the matching update returns a nonzero result, so a save
                    // that returns zero leaves that slot as it was.
                    int result1 = VisualUnitDetailDAL.UpdateVisualUnitDetails(measure1.DetailId, measure1.DisplayOrder);
                    if (result1 != 0)
                    {
                        visualUnit.MeasureList[0] = measure2;
                    }
                    int result2 = VisualUnitDetailDAL.UpdateVisualUnitDetails(measure2.DetailId, measure2.DisplayOrder);
                    if (result2 != 0)
                    {
                        visualUnit.MeasureList[1] = measure1;
                    }
                }
            }

            // No rows means no series, so displayChart stays false and only the measure swap above
            // has any effect.
            int vuOutputRowCount = Helper.GetDataSetRowCount(vuDataSet);

            if (vuOutputRowCount > 0)
            {
                // Only the first table of the data set is charted; any further tables are ignored.
                DataTable sourceTable = vuDataSet.Tables[0];
                try
                {
                    switch (chartVariationType)
                    {
                        case ChartVariationType.ScatterPlot:
                        case ChartVariationType.Scatter:
                            {
                                // Scatter chart Pre-Checks based on Business Rules

                                // X Axis Attribute
                                DTO_VisualUnitDetail vuDetail_X = null;
                                string X_axis_DimensionName = String.Empty;


                                // The dimension used to label points comes from the X axis when it
                                // holds exactly one field, and otherwise from the first Y-axis
                                // field.
                                if (visualUnit.XAxisList.Count == 1)
                                {
                                    vuDetail_X = visualUnit.XAxisList[0];
                                }
                                else
                                {
                                    vuDetail_X = visualUnit.YAxisList[0];
                                }

                                // This column name is read from every row and reported as
                                // dimensionName and in the truncation message.
                                X_axis_DimensionName = GetBinnedFieldName(vuDetail_X);

                                clientDtoResponse.chartData.xAxis.title = GetRawAggregratedMeasureName(visualUnit.MeasureList[0]);

                                // Y Axis Measure
                                clientDtoResponse.chartData.yAxis.title = GetRawAggregratedMeasureName(visualUnit.MeasureList[1]);

                                string xAxisValue = string.Empty;
                                string data_point = string.Empty;
                                // A data type on the bin takes precedence, and the field's own
                                // metadata type is used only when the bin is missing or reports
                                // None.
                                HLDataType xURLDimensionType = HLDataType.None;

                                if (vuDetail_X.MetaDataBin != null)
                                {
                                    if (vuDetail_X.MetaDataBin.DataType != HLDataType.None)
                                        xURLDimensionType = vuDetail_X.MetaDataBin.DataType;
                                }

                                if (xURLDimensionType == HLDataType.None)
                                    xURLDimensionType = vuDetail_X.MetaData.DataType;

                                string X_axis_Lookup = string.Empty;

                                if (vuDetail_X.MetaData.DataType == HLDataType.Percentage || vuDetail_X.MetaData.DataType == HLDataType.Fragments)
                                    X_axis_Lookup = GetRawAggregratedMeasureName(visualUnit.MeasureList[0]);
                                else
                                    X_axis_Lookup = X_axis_DimensionName;

                                // Points are emitted in the order SmartSortDataTable returns, so
                                // the drill-through cellIds follow that sorted order.
                                DataTable scatterDS = SmartSortDataTable(sourceTable, visualUnit, vuDetail_X, chartSettings, "");


                                int maxProcessedDataPoints_X = 1;

                                // This pass formats every row's dimension label, but it keeps no
                                // result beyond the final value of data_point.
                                foreach (DataRow row in scatterDS.Rows)
                                {
                                    if (maxProcessedDataPoints_X >= 900)
                                    {
                                        break;
                                    }

                                    xAxisValue = row[X_axis_DimensionName].ToString();

                                    if (string.IsNullOrEmpty(xAxisValue))
                                    {
                                        xAxisValue = "(unknown)";
                                    }

                                    data_point = GetFormattedDimensionDataPoint(vuDetail_X, null, xAxisValue).value;
                                }

  

                                // Only one series is built, so every cellId starts with 1.
                                int ProcessedDataSeries = 1;

                                DTO_VisualUnitDetail vuDetail_Y1 = visualUnit.MeasureList[0];
                                DTO_VisualUnitDetail vuDetail_Y2 = visualUnit.MeasureList[1];

                                string Y1_Measure = GetRawAggregratedMeasureName(vuDetail_Y1);
                                string Y2_Measure = GetRawAggregratedMeasureName(vuDetail_Y2);


                                ChartDataSeries chartDataSeries = new ChartDataSeries();
                                chartDataSeries.name = RunVUHelper.GetFormattedMeasureName(vuDetail_Y1);
                                chartDataSeries.measuretype = vuDetail_Y1.MetaData.DataType;


                                // The counter is reset to 1 before the real pass and serves both
                                // as the row cap and as the point index in cellId.
                                maxProcessedDataPoints_X = 1;

                                foreach (DataRow dataRow in scatterDS.Rows)
                                {
                                    // The counter starts at 1 and the loop stops once it reaches
                                    // 1000, so at most 999 rows become points.
                                    if (maxProcessedDataPoints_X >= 1000)
                                    {
                                        break;
                                    }

                                    // Empty or null dimension values are shown as "(unknown)" so
                                    // every point carries a label.
                                    xAxisValue = dataRow[X_axis_DimensionName].ToString();

                                    if (string.IsNullOrEmpty(xAxisValue))
                                    {
                                        xAxisValue = "(unknown)";
                                    }

                                    data_point = GetFormattedDimensionDataPoint(vuDetail_X, null, xAxisValue).value;

                                    // The measure columns are found by their aggregated names, so
                                    // the sorted table must contain columns named exactly as
                                    // GetRawAggregratedMeasureName returns.
                                    DataColumn vuDetail_Y1_ColName = scatterDS.Columns[Y1_Measure];
                                    DataColumn vuDetail_Y2_ColName = scatterDS.Columns[Y2_Measure];


                                    // index holds the first measure (horizontal position) and
                                    // value holds the second (vertical position), both rounded by
                                    // data type. For example, a Number value of 2.125 becomes
                                    // 2.12.
                                    Scatterdata subItemRecord1 = new Scatterdata();
                                    subItemRecord1.index = GetChartMeasureDataPoint(vuDetail_Y1, Helper.ConvertToDouble(dataRow[vuDetail_Y1_ColName].ToString()));
                                    subItemRecord1.value = GetChartMeasureDataPoint(vuDetail_Y2, Helper.ConvertToDouble(dataRow[vuDetail_Y2_ColName].ToString()));
                                    subItemRecord1.dimension = data_point;
                                    subItemRecord1.dimensionName = X_axis_DimensionName.ToString();

                                    chartDataSeries.Scatterdata.Add(subItemRecord1);

                                    #region Drillthru

                                    // Each point gets one drill-through entry, and its list
                                    // position matches the point's position in Scatterdata.
                                    DrillThruDP dtdp = new DrillThruDP();
                                    dtdp.meId = vuDetail_Y1.MetaDataId;
                                    // For example, the fifth point of series 1 gets cellId "1_5".
                                    dtdp.cellId = String.Format("{0}_{1}", ProcessedDataSeries, maxProcessedDataPoints_X);
                                    dtdp.vuDeId = vuDetail_Y1.DetailId;

                                    // The first drill dimension describes the first measure and
                                    // carries its rounded value as text.
                                    DrillThruDimDP dtdim = new DrillThruDimDP();
                                    dtdim.mdId = vuDetail_Y1.MetaDataId;
                                    dtdim.mdBId = vuDetail_Y1.MetaDataBin.Id;
                                    dtdim.val = subItemRecord1.index.ToString();
                                    dtdim.drill = RunVisualUnitBase.CanDrillThru(visualUnit, vuDetail_Y1, xAxisValue, vuDetail_Y2);

                                    dtdp.dimDPs.Add(dtdim);

                                    // The second drill dimension describes the label field and
                                    // carries the formatted label, not the raw cell value.
                                    dtdim = new DrillThruDimDP();
                                    dtdim.mdId = vuDetail_X.MetaDataId;
                                    // The bin id is set only when the label field has a bin;
                                    // otherwise mdBId keeps its default.
                                    if (vuDetail_X.MetaDataBin != null)
                                        dtdim.mdBId = vuDetail_X.MetaDataBin.Id;
                                    dtdim.val = data_point;
                                    dtdim.drill = RunVisualUnitBase.CanDrillThru(visualUnit, vuDetail_X, xAxisValue, vuDetail_Y2); ;
                                    dtdp.dimDPs.Add(dtdim);

                                    clientDtoResponse.drillThruDPList.Add(dtdp); 

                                    #endregion

                                    maxProcessedDataPoints_X++;
                                }

                                clientDtoResponse.chartData.dataSeries.Add(chartDataSeries);

                                ProcessedDataSeries++;

                                // totalRows counts all sorted rows, not only the points that were
                                // emitted.
                                clientDtoResponse.totalRows = scatterDS.Rows.Count;
                                // For example, with 1500 rows the message reads "Only first 1000
                                // of 1500" followed by the dimension column name in bold HTML.
                                if (clientDtoResponse.totalRows > 1000)
                                {
                                    clientDtoResponse.maxCategoriesMessage = string.Format("Only first {0} of {1} <strong>{2}</strong> values are displayed.", 1000, clientDtoResponse.totalRows, X_axis_DimensionName);
                                }
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    throw;
                }

                finally
                {
                    // Dispose of the data set to release resources
                    if (vuDataSet != null)
                    {
                        // The data set held by responseRunVisualUnit is disposed here even when an
                        // exception is rethrown, so callers must not read VisualUnitData after
                        // this method returns.
                        vuDataSet.Dispose();
                    }
                }
            }

            if (clientDtoResponse.chartData.dataSeries.Count > 0)
            {
                clientDtoResponse.displayChart = true;
            }

            return true;
        }
               

        /// <summary>
        /// Chooses which data type drives rounding. A PowerStat measure whose business parameter is
        /// Time is rounded as Time, which divides the value by 3600. Every other measure, including
        /// other PowerStat cases, uses its own metadata type.
        /// </summary>
        protected static double GetChartMeasureDataPoint(DTO_VisualUnitDetail vuDetail, double dataPoint)
        {
            if (vuDetail.MetaData.DataType == HLDataType.PowerStat)
            {
                if (vuDetail.BusinessParameter.DataType == HLDataType.Time)
                    return GetChartMeasureDataPoint(vuDetail.BusinessParameter.DataType, dataPoint);
                else
                    return GetChartMeasureDataPoint(vuDetail.MetaData.DataType, dataPoint);
            }

            return GetChartMeasureDataPoint(vuDetail.MetaData.DataType, dataPoint);
        }

        /// <summary>
        /// Aggregates one measure across groups that are already keyed by the x-axis value, and
        /// reads the column named by the formatted measure name. It returns null for any aggregate
        /// function other than Sum, Min or Max, which makes the caller skip the measure.
        /// </summary>
        private static List<DTO_AggregateChartMultipleMeasures> ApplyAggregateFunction(DTO_VisualUnitDetail measurevuD, IEnumerable<IGrouping<string, DataRow>> dataGroups)
        {
            var measure = RunVUHelper.GetFormattedMeasureName(measurevuD);

            // Determine aggregation based on given type
            switch (measurevuD.AggregateFunction)
            {
                // Field<object> yields null for DBNull, so missing cells count as 0 in the sum. A
                // null group key becomes an empty string, so it merges with rows whose key is
                // already empty.
                case HLAggregateFunction.Sum:
                    return dataGroups
                        .Select(grp => new DTO_AggregateChartMultipleMeasures
                        {
                            xAxisMetadata = grp.Key.IsNullOrEmpty() ? string.Empty : grp.Key,
                            filteredMetadata = totalDisplayString,
                            measureValue = grp.Sum(r => r.Field<object>(measure) is object val ? Helper.ConvertToDouble(val) : 0)
                        })
                        .ToList();

                // Because missing cells count as 0, a group with any null cell and only positive
                // values has a minimum of 0.
                case HLAggregateFunction.Min:
                    return dataGroups
                        .Select(grp => new DTO_AggregateChartMultipleMeasures
                        {
                            xAxisMetadata = grp.Key.IsNullOrEmpty() ? string.Empty : grp.Key,
                            filteredMetadata = totalDisplayString,
                            measureValue = grp.Min(r => r.Field<object>(measure) is object val ? Helper.ConvertToDouble(val) : 0)
                        })
                        .ToList();

                case HLAggregateFunction.Max:
                    return dataGroups
                        .Select(grp => new DTO_AggregateChartMultipleMeasures
                        {
                            xAxisMetadata = grp.Key.IsNullOrEmpty() ? string.Empty : grp.Key,
                            filteredMetadata = totalDisplayString,
                            measureValue = grp.Max(r => r.Field<object>(measure) is object val ? Helper.ConvertToDouble(val) : 0)
                        })
                        .ToList();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Produces one row per distinct x-axis value. It has a string column for the x value, a
        /// string column for the filter label, and one double column per measure, named by the
        /// formatted measure name.
        /// </summary>
        protected static DataTable AggregateDataTableMultipleMeasures(DataTable tablesToBeAggregated,List<string> SeriesList, List<DTO_VisualUnitDetail> measures, string xAxisMetadata, string filteredMetadata,SortOrder sort = SortOrder.DataWarehouse)
        {

            var aggergatedDataTable = new DataTable();
            
            aggergatedDataTable.Columns.Add(xAxisMetadata, typeof(string));
            aggergatedDataTable.Columns.Add(filteredMetadata, typeof(string));


            // Calcualate Aggregation Result for Measures
            var measureList = new List<string>();
            var aggregationResult = new List<DTO_AggregateChartMultipleMeasures>();

            // The dictionary merges results from all measures into one record per x-axis value.
            var set = new Dictionary<string, DTO_AggregateChartMultipleMeasures>();

            foreach (var measure in measures)
            {
                // A column is added for every measure, including any that ApplyAggregateFunction
                // later skips; those columns stay DBNull.
                aggergatedDataTable.Columns.Add(RunVUHelper.GetFormattedMeasureName(measure), typeof(double));
            }

            foreach (var measurevuD in measures)
            {
                // Group by the x axis metadata
                var measureName = RunVUHelper.GetFormattedMeasureName(measurevuD);
                // Each measure groups the same rows by the same column, so every x value gets one
                // value from each aggregated measure. This keeps measures[j] aligned with
                // measureList[j].
                var dataGroups = from row in tablesToBeAggregated.AsEnumerable()
                                 group row by row.Field<string>(xAxisMetadata) into grp
                                 select grp;

                var result = ApplyAggregateFunction(measurevuD, dataGroups);
                if (result != null)
                {
                    measureList.Add(measureName);

                    foreach (var res in result)
                    {
                        DTO_AggregateChartMultipleMeasures value = null;

                        // The first measure creates the record for a key, and later measures
                        // append their value and name to the same record.
                        bool exist = set.TryGetValue(res.xAxisMetadata, out value);
                        value = exist ? value : new DTO_AggregateChartMultipleMeasures();

                        value.xAxisMetadata = res.xAxisMetadata;
                        value.filteredMetadata = res.filteredMetadata;

                        value.measures = value.measures == null ? new List<double>() : value.measures;
                        value.measures.Add(res.measureValue);

                        value.measureName = value.measureName == null ? new List<string>() : value.measureName;
                        value.measureName.Add(measureName);

                        if (!exist)
                        {
                            set.Add(res.xAxisMetadata, value);
                            aggregationResult.Add(value);
                        }
                        else
                            set[res.xAxisMetadata] = value;
                    }
                }

            }

          
            // Rows are built from the merged records, copying each measure value into the column
            // named at the same position in measureList.
            foreach (var kvp in set)
            {
                DTO_AggregateChartMultipleMeasures dto_aggregate = kvp.Value;
                var newdataRow = aggergatedDataTable.NewRow();
                newdataRow[xAxisMetadata] = dto_aggregate.xAxisMetadata;
                newdataRow[filteredMetadata] = dto_aggregate.filteredMetadata;
                int j = 0;
                measureList.ForEach(measure =>
                {
                    newdataRow[measure] = dto_aggregate.measures[j++];
                });
                aggergatedDataTable.Rows.Add(newdataRow);
            }

           
            //Sorting
            if (sort == SortOrder.DataDescending)
                aggergatedDataTable.DefaultView.Sort = measureList[0] + " DESC";

            // Sorting by data uses the first aggregated measure, so measureList must not be empty
            // when DataAscending or DataDescending is requested.
            if (sort == SortOrder.DataAscending)
                aggergatedDataTable.DefaultView.Sort = measureList[0] + " ASC";

            // ToTable materialises the view order into a new table, so the data sort is fixed
            // before the numeric sort below.
            aggergatedDataTable = aggergatedDataTable.DefaultView.ToTable();


            // Sort using numeric value extracted from xAxisMetadata
            // First, create a helper column to hold the extracted number
            string sortColumnName = "__tmp_sortindex__";
            // A temporary integer column holds the number that RemoveTildeChar extracts from each
            // x value, and it is removed before the table is returned.
            aggergatedDataTable.Columns.Add(sortColumnName, typeof(int));

            foreach (DataRow row in aggergatedDataTable.Select(string.Empty))
            {
                DTO_SortPair chunks = RunVUHelper.RemoveTildeChar(row[xAxisMetadata].ToString());

                // Values with no extracted number get Int32.MinValue, so they sort ahead of every
                // numbered value.
                row[sortColumnName] = chunks.index.HasValue == false ? Int32.MinValue : chunks.index;

            }

            // Sort based on the numeric column in ascending order
            DataRow[] sortedRows = aggergatedDataTable.Select(string.Empty, $"{sortColumnName} ASC");

            // Remove sorting helper column after sorting
            aggergatedDataTable.Columns.Remove(sortColumnName);

            // Create a new DataTable to hold the sorted results
            DataTable dt = aggergatedDataTable.Clone();
            // The rows are copied into an empty clone in sorted order, because the Select result
            // is only an array of rows from the old table.
            foreach (DataRow dataRow in sortedRows)
            {
                dt.ImportRow(dataRow);
            }

            return dt;

        }

        /// <summary>
        /// Sums an integer measure per x value, separately for each series in SeriesList. It
        /// returns a table with x, series, filter-label and measure columns. Rows whose series cell
        /// is empty, or whose series is not listed, are left out.
        /// </summary>
        protected static DataTable AggregateDataTable(DataTable tablesToBeAggregated,List<string> SeriesList, string measure, string xAxisMetadata, string seriesMetaData, string filteredMetadata, SortOrder sort)
        {

            var aggergatedDataTable = new DataTable();
            aggergatedDataTable.Columns.Add(xAxisMetadata, typeof(string));
            aggergatedDataTable.Columns.Add(seriesMetaData, typeof(string));
            aggergatedDataTable.Columns.Add(filteredMetadata, typeof(string));
            
            // The measure column is typed int and read with Field<int>, so source cells must hold
            // integers. A DBNull cell would throw during the sum.
            aggergatedDataTable.Columns.Add(measure, typeof(int));

            var aggregationResult = new List<DTO_AggregareChart>();

            // Rows are added series by series in SeriesList order, and within each series in group
            // order, before the final sort.
            foreach (var series in SeriesList)
            {
                // Group by the x axis metadata
                var dataGroups = tablesToBeAggregated.AsEnumerable()
                         .Where(row => !string.IsNullOrEmpty(row.Field<string>(seriesMetaData)) && row.Field<string>(seriesMetaData) == series)
                         .GroupBy(row => row.Field<string>(xAxisMetadata))
                         .Select(grp => new
                         {
                             xAxisMetadata = grp.Key,
                             seriesMetaData = series,
                             filteredMetadata = totalDisplayString,
                             measure = grp.Sum(r => r.Field<int>(measure))
                         });

                // Iterate through the results
                foreach (var row in dataGroups)
                {
                    var dtoso = new DTO_AggregareChart();
                    dtoso.xAxisMetadata = row.xAxisMetadata;
                    dtoso.seriesMetaData = row.seriesMetaData;
                    dtoso.filteredMetadata = row.filteredMetadata;
                    dtoso.measure = row.measure;

                    aggregationResult.Add(dtoso);
                }
            }

            foreach (var result in aggregationResult) 
            {
                var newdataRow = aggergatedDataTable.NewRow();
                newdataRow[xAxisMetadata] = result.xAxisMetadata;
                newdataRow[seriesMetaData] = result.seriesMetaData;
                newdataRow[filteredMetadata] = result.filteredMetadata;
                newdataRow[measure] = result.measure;

                aggergatedDataTable.Rows.Add(newdataRow);
            }

            // The final order comes from SortDataTableUsingGroupNumber. It receives the x column
            // name and a filter expression that matches the filter-label column against
            // totalDisplayString.
            aggergatedDataTable = SortDataTableUsingGroupNumber(aggergatedDataTable, string.Format("{0}", xAxisMetadata), string.Format("[{0}] {1}", filteredMetadata, GetSelectFilterClause(totalDisplayString)));
            return aggergatedDataTable;
        }

        /// <summary>
        /// Rounds a value to two decimals according to its data type; types not listed here are
        /// returned unchanged.
        /// </summary>
        private static double GetChartMeasureDataPoint(HLDataType hlDataType, double dataPoint)
        {
            double chartDataPoint = dataPoint;

            int fractionalDigits = 2;

            switch (hlDataType)
            {
                // Currency rounds half away from zero, so 2.125 becomes 2.13.
                case HLDataType.Currency:
                    chartDataPoint = Math.Round(dataPoint, fractionalDigits, MidpointRounding.AwayFromZero);
                    break;
                // These types use the default banker's rounding, so 2.125 becomes 2.12.
                case HLDataType.Number:
                case HLDataType.Power:
                case HLDataType.Health:
                    chartDataPoint = Math.Round(dataPoint, fractionalDigits);
                    break;
                // Time values are divided by 3600 before rounding; for example, 5400 becomes 1.5.
                case HLDataType.Time:
                    chartDataPoint = Math.Round((dataPoint / 3600), fractionalDigits, MidpointRounding.AwayFromZero);
                    break;
            }

            return chartDataPoint;
        }
    }
}
