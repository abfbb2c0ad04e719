using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using FoundationsRequest = ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using FoundationsResponse = ValtaTo.BusinessLayer.Utils.FoundationsResponse;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// A report's data as its table shows it: one page of rows (PageSize of them, all when none is given), one column
        /// per dimension and per measure, each value formatted as its field reads; and, for the export, ReportData (JSON):
        /// the single values of a report of measures alone, else the table's Headers and all its rows (contentArray).
        /// </summary>
        public static DTO_BuildVisualUnitDataOutput BuildVisualUnitData(DTO_BuildVisualUnitDataInput input, FoundationsRequest.RunVisualUnitWithId request,
            FoundationsResponse.RunVisualUnitWithId response, DTO_User userContext)
        {
            var output = new DTO_BuildVisualUnitDataOutput();
            DTO_VisualUnit visualUnit = input.VisualUnit;
            DataTable table = input.VisualUnitData != null && input.VisualUnitData.Tables.Count > 0 ? input.VisualUnitData.Tables[0] : new DataTable();
            List<DTO_VisualUnitDetail> dimensions = visualUnit.XAxisList.Concat(visualUnit.YAxisList).ToList();

            string dimensionText(DTO_VisualUnitDetail dimension, DataRow row)
            {
                string column = GetBinnedFieldName(dimension);
                return GetFormattedDimensionDataPoint(dimension, column, table.Columns.Contains(column) ? Helper.ConvertToString(row[column]) : string.Empty).value;
            }
            string measureText(DTO_VisualUnitDetail measure, DataRow row)
            {
                string column = GetRawAggregratedMeasureName(measure);
                object value = table.Columns.Contains(column) ? row[column] : null;
                return Helper.IsNullOrEmpty(value) ? "-" : GetFormattedMeasureDataPoint(measure, Helper.ConvertToDouble(value));
            }

            output.IsSingleVU = dimensions.Count == 0 && visualUnit.MeasureList.Count > 0;
            if (output.IsSingleVU)
                output.ReportData = JsonConvert.SerializeObject(BuildSVU(visualUnit, input.VisualUnitData));
            else
                output.ReportData = JsonConvert.SerializeObject(new
                {
                    Headers = dimensions.Select(GetBinnedFieldName).Concat(visualUnit.MeasureList.Select(RunVUHelper.GetFormattedMeasureName)),
                    contentArray = table.Rows.Cast<DataRow>().Select(row => dimensions.Select(d => dimensionText(d, row)).Concat(visualUnit.MeasureList.Select(m => measureText(m, row))))
                });
            output.ShowTablePercentages = response?.tableSettings?.ShowTablePercentages ?? false;
            output.TotalRows = table.Rows.Count;
            int pageSize = input.PageSize > 0 ? input.PageSize : Math.Max(table.Rows.Count, 1);
            int pageNumber = input.PageNumber > 0 ? input.PageNumber : 1;
            output.TotalPages = Math.Max(1, (int)Math.Ceiling(table.Rows.Count / (double)pageSize));

            var html = new StringBuilder();
            html.AppendFormat("<table id='vu_table_{0}' class='vu-table'><thead><tr>", input.VisualUnitId);
            foreach (DTO_VisualUnitDetail dimension in dimensions)
                html.AppendFormat("<th>{0}</th>", WebUtility.HtmlEncode(GetBinnedFieldName(dimension)));
            foreach (DTO_VisualUnitDetail measure in visualUnit.MeasureList)
                html.AppendFormat("<th class='vu-measure'>{0}</th>", WebUtility.HtmlEncode(RunVUHelper.GetFormattedMeasureName(measure)));
            html.Append("</tr></thead><tbody>");
            foreach (DataRow row in table.Rows.Cast<DataRow>().Skip((pageNumber - 1) * pageSize).Take(pageSize))
            {
                html.Append("<tr>");
                foreach (DTO_VisualUnitDetail dimension in dimensions)
                    html.AppendFormat("<td>{0}</td>", WebUtility.HtmlEncode(dimensionText(dimension, row)));
                foreach (DTO_VisualUnitDetail measure in visualUnit.MeasureList)
                    html.AppendFormat("<td class='vu-measure'>{0}</td>", WebUtility.HtmlEncode(measureText(measure, row)));
                html.Append("</tr>");
            }
            html.Append("</tbody></table>");
            output.DataDisplayAsHtml = html.ToString();
            return output;
        }
    }
}
