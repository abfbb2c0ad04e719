/*
 * Builds the HTML and helper values used to render a visual unit as a chart or table. This covers
 * the header's View and Actions menus, an HTML-encoded dump of the unit's configuration, measure
 * column names, target text, formatted data points and drill-through CSS classes. It also sorts
 * the unit's result DataTable: SmartSortDataTable builds a sort expression with
 * GetRawAggregratedMeasureName, GetBinnedFieldName or GetSortOrder, then passes it to
 * SortDataTable or SortDataTableUsingGroupNumber. Every method is static, keeps no state between
 * calls and reads only the DTOs and rows passed to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;


using System.Data;

using ValtaTo.DataTransferObjects;
using ValtaTo.DataLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;
using ValtaTo.Utilities;

namespace ValtaTo.BusinessLayer.RunVUBL
{
    public partial class RunVisualUnitBase
    {
        /// <summary>
        /// True only when both hold: the user did not create the visual unit (its UserId differs
        /// from the user's Id) and the user's type is Admin.
        /// </summary>
        private static bool isWorkspaceSharedWithAnotherAdminAndNonCreatorUser(DTO_VisualUnit visualUnit, DTO_User user)
        {
            return user.Id != visualUnit.UserId && user.UserTypeNum == Helper.UserType.Admin;
        }

        /// <summary>
        /// Returns the negation of user.trueUser, so any user whose trueUser flag is false counts
        /// as proxying.
        /// </summary>
        private static bool isAdminUserProxying(DTO_User user)
        {
            return !user.trueUser;
        }

        /// <summary>
        /// Returns one &lt;ul&gt; holding a loading placeholder, an optional View menu and an
        /// optional Actions menu, all keyed by visualUnitId so client script can reach each unit's
        /// elements. Finding mode, which suppresses both menus, applies only when dtoVisualUnit is
        /// non-null and has no X and no Y dimensions; a null unit leaves findingMode false, so its
        /// menus can still render.
        /// </summary>
        protected static string GetParamsActionsDisplaySection(bool isError, DTO_VisualUnit dtoVisualUnit,
            int visualUnitId, int tempVisualUnitId, DTO_User userContext, Helper.VisualUnitViewerType viewerType,
            List<Helper.VisualUnitViewerType> availableChartTypes, int totalRows,
            DTO_ChartSwitch chartSwitch, DTO_ChartSettings chartSettings, DTO_TableSettings tableSettings = null)
        {
            // dirtyDataBuilder collects the returned markup; viewMenuBuilder builds the View entry
            // on its own and is appended to it in one piece only when that entry is wanted.
            StringBuilder dirtyDataBuilder = new StringBuilder();
            StringBuilder viewMenuBuilder = new StringBuilder();
            StringBuilder actionMenuBuilder = new StringBuilder();
            Boolean findingMode = false;
            if (dtoVisualUnit != null)
            {
                // Both axis lists must be empty; a unit with only X or only Y dimensions is not in
                // finding mode.
                if (dtoVisualUnit.XAxisList.Count == 0 && dtoVisualUnit.YAxisList.Count == 0)
                {
                    findingMode = true;
                }
            }
            dirtyDataBuilder.Append("<ul class='dashboard-vu-action-list'>");
            // The loading spinner is always emitted but starts hidden through the 'hide' class, so
            // even finding mode returns a list with this one item.
            dirtyDataBuilder.AppendFormat("<li class='dashboard-vu-action-item'><span id='vu_header_params_loading_{0}' class='padding-right-large hide'><span class='ajax-loading-box'><span class='ajax-loading-image'>Loading...</span></span></span></li>", visualUnitId);
            if (!findingMode)
            {
                // With zero rows the View entry is left out entirely, including its trailing
                // bullet divider.
                if (totalRows > 0)
                {
                    // Both branches open the item and emit the same View link; only when chart
                    // types are available can a Switch item follow it.
                    if (availableChartTypes.Count > 0)
                    {
                        Boolean isSwitchAdded = false;
                        viewMenuBuilder.Append("<li class='dashboard-vu-action-item'>");
                        viewMenuBuilder.AppendFormat("<a id='link_dashboard_vu_chart_params_actions_{0}' href=\"javascript:void(0);\" class='popup-menu-link-vu-actions'><span class='name medium'>View</span><span class='image smaller'>&#9660;</span></a>", visualUnitId);
                        // The Switch item and its wrapper are emitted with the 'hide' class; their
                        // content comes from GetChartSwitchContent with its first argument set to
                        // true.
                        if (IsChartSwitchAllowed(dtoVisualUnit, viewerType))
                        {
                            viewMenuBuilder.AppendFormat("<li id='link_dashboard_vu_params_switch_{0}' class='divider hide'><span class='menu-item-icon menu-item-icon-left'></span><span class='menu-item-label'><span class='name medium'>Switch</span>",visualUnitId);
                            viewMenuBuilder.AppendFormat("<div id='dashboard_vu_params_switch_wrapper_{0}' class='hide'>", visualUnitId);
                            viewMenuBuilder.Append(GetChartSwitchContent(true, dtoVisualUnit, visualUnitId, chartSwitch, viewerType));
                            viewMenuBuilder.Append("</div>");
                            viewMenuBuilder.Append("</li>");
                            isSwitchAdded = true;
                        }
                        viewMenuBuilder.Append("</li>");
                    }
                    else
                    {
                        viewMenuBuilder.Append("<li class='dashboard-vu-action-item'>");
                        viewMenuBuilder.AppendFormat("<a id='link_dashboard_vu_chart_params_actions_{0}' href=\"javascript:void(0);\" class='popup-menu-link-vu-actions'><span class='name medium'>View</span><span class='image smaller'>&#9660;</span></a>", visualUnitId);
                    }
                    // The bullet separates the View entry from the Actions entry that may follow
                    // it.
                    viewMenuBuilder.Append("<span class='dashboard-menu-divider'>&bull;</span>");
                    viewMenuBuilder.Append("</li>");
                    dirtyDataBuilder.Append(viewMenuBuilder.ToString());
                }
            }
            // The Actions menu needs both no error and a non-finding-mode unit; it does not depend
            // on totalRows, so it appears even when the View menu was dropped for having no rows.
            if (!isError && !findingMode)
            {
                dirtyDataBuilder.Append("<li class='dashboard-vu-action-item'>");
                dirtyDataBuilder.AppendFormat("<a id='link_dashboard_vu_params_actions_{0}' href=\"javascript:void(0);\" class='{1}'><span class='name medium'>Actions</span><span class='image smaller'>&#9660;</span></a>", visualUnitId, "popup-menu-link-vu-actions");
                dirtyDataBuilder.AppendFormat("<div id='dashboard_vu_params_actions_wrapper_{0}' href=\"javascript:void(0);\" class='hide popup-menu-wrapper {1}'>", visualUnitId, "dashboard-vu-actions-wrapper");
                dirtyDataBuilder.AppendFormat("<ul id='dashboard_vu_params_actions_menu_items_{0}' class='popup-menu-items'>", visualUnitId);
                // Chart views offer image export only; every other viewer type offers CSV export
                // of the report data instead.
                if (IsViewTypeChart(viewerType)) {
                    dirtyDataBuilder.AppendFormat("<li onclick=\"javascript:valtaToWorkspace.exportVUChartDialog({0}, {1}); return false;\">Save chart as an image</li>", visualUnitId, tempVisualUnitId);
                }
                else
                {
                    // With rows, the item calls exportVUData with the 'csv' format; with none, a
                    // disabled item is shown instead.
                    if (totalRows > 0)
                    {
                        dirtyDataBuilder.AppendFormat("<li class='divider' onclick=\"javascript:valtaToWorkspace.exportVUData({0}, {1},'csv'); return false;\">Export {2} data as csv</li>", visualUnitId, tempVisualUnitId, "report");
                    }
                    else
                    {
                        // The disabled item carries the ui-state-disabled class and no onclick,
                        // and the surrounding span's title supplies the "No data to export"
                        // tooltip.
                        dirtyDataBuilder.AppendFormat("<span title=\"No data to export\"><li  id=\"vu_action_menu_item_export_{0}\" class='divider ui-state-disabled'>Export {1} data as csv</li></span>", visualUnitId, "report");
                    }
                }
                dirtyDataBuilder.Append("</ul>");
                dirtyDataBuilder.Append("</div>");
                dirtyDataBuilder.Append("</li>");
            }
            // Closes the outer list opened at the start, so the result is a complete <ul> on every
            // path.
            dirtyDataBuilder.Append("</ul>");
            return dirtyDataBuilder.ToString();
        }

        /// <summary>
        /// Convert.ToString turns a null object into an empty string, and HtmlEncode escapes
        /// characters such as &lt; and &amp; so names can be placed in the diagnostic markup as
        /// text.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Builds a diagnostic HTML block: a header with the user's full name, the unit name
        /// ("unknown" when the unit is null) and vuId, which defaults to -1. With a null unit only
        /// the header is returned. Otherwise it adds Measures, Filters, X-Axis and Y-Axis tables,
        /// plus a settings table when vuType is exactly "chart" or "table" (case-sensitive).
        /// </summary>
        protected static string ReportConfigHTML(DTO_VisualUnit dtoVisualUnit, DTO_User currentUser, string vuType, string filterError, int vuId = -1)
        {
            string vuConfigError = string.Empty;
            vuConfigError = HtmlText(currentUser.FullName) + ": vuName=" + (dtoVisualUnit == null ? "unknown" : HtmlText(dtoVisualUnit.Name));
            vuConfigError = vuConfigError + ": vuID= " + vuId.ToString();
            if (dtoVisualUnit != null)
            {
                vuConfigError = vuConfigError + "<br><b>Viewer Type: </b>" + HtmlText(dtoVisualUnit.ViewerType.ToString());
                if (!string.IsNullOrEmpty(filterError)) vuConfigError = vuConfigError + "<br><b>Filter Error: </b>" + HtmlText(filterError);
                vuConfigError = vuConfigError + "<br><div><b>Measures</b><table style=\" border:solid 1px; border-collapse:collapse;\"><tr><td style =\" border:solid 1px;\">FieldKey</td><td style =\" border:solid 1px;\">FieldName</td><td style =\" border:solid 1px;\">On</td><td style =\" border:solid 1px;\">CategoryName</td></tr>";
                // For measures the "On" column depends on AxisSubType: the business parameter name
                // for Custom, the single-value report name for SingleValue, and the aggregate
                // function for anything else.
                foreach (DTO_VisualUnitDetail md in dtoVisualUnit.MeasureList)
                {
                    string displayBinaryType = string.Empty;
                    switch (md.AxisSubType)
                    {
                        case Helper.AxisSubType.Custom:
                            displayBinaryType = md.BusinessParameter.Name;
                            break;
                        case Helper.AxisSubType.SingleValue:
                            displayBinaryType = md.SingleValueReport.Name;
                            break;
                        default:
                            displayBinaryType = md.AggregateFunction.ToString();
                            break;
                    }
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">{0}</td><td style =\" border:solid 1px;\">{1}</td><td style =\" border:solid 1px;\">{2}</td><td style =\" border:solid 1px;\">{3}</td></tr>", HtmlText(md.MetaData.FieldKey), HtmlText(md.MetaData.FieldName), HtmlText(displayBinaryType), HtmlText(md.MetaData.CategoryName));
                }
                vuConfigError = vuConfigError + "</table><b>Filters</b><br><table style=\" border:solid 1px; border-collapse:collapse;\"><tr><td style =\" border:solid 1px;\">FieldKey</td><td style =\" border:solid 1px;\">FieldName</td><td style =\" border:solid 1px;\">On</td><td style =\" border:solid 1px;\">CategoryName</td></tr>";
                // For filters the "On" column shows each detail's FilterDisplayText.
                foreach (DTO_VisualUnitDetail fd in dtoVisualUnit.FilterableList)
                {
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">{0}</td><td style =\" border:solid 1px;\">{1}</td><td style =\" border:solid 1px;\">{2}</td><td style =\" border:solid 1px;\">{3}</td></tr>", HtmlText(fd.MetaData.FieldKey), HtmlText(fd.MetaData.FieldName), HtmlText(fd.FilterDisplayText), HtmlText(fd.MetaData.CategoryName));
                }
                vuConfigError = vuConfigError + "</table><b>X-Axis Dimensions</b><br><table style=\" border:solid 1px; border-collapse:collapse;\"><tr><td style =\" border:solid 1px;\">FieldKey</td><td style =\" border:solid 1px;\">FieldName</td><td style =\" border:solid 1px;\">On</td><td style =\" border:solid 1px;\">CategoryName</td></tr>";
                // For X and Y dimensions the "On" column is the detail's AggregateFunction,
                // formatted directly by string.Format.
                foreach (DTO_VisualUnitDetail xd in dtoVisualUnit.XAxisList)
                {
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">{0}</td><td style =\" border:solid 1px;\">{1}</td><td style =\" border:solid 1px;\">{2}</td><td style =\" border:solid 1px;\">{3}</td></tr>", HtmlText(xd.MetaData.FieldKey), HtmlText(xd.MetaData.FieldName), xd.AggregateFunction, HtmlText(xd.MetaData.CategoryName));
                }
                vuConfigError = vuConfigError + "</table><b>Y-Axis Dimensions</b><br><table style=\" border:solid 1px; border-collapse:collapse;\"><tr><td style =\" border:solid 1px;\">FieldKey</td><td style =\" border:solid 1px;\">FieldName</td><td style =\" border:solid 1px;\">On</td><td style =\" border:solid 1px;\">CategoryName</td></tr>";
                foreach (DTO_VisualUnitDetail yd in dtoVisualUnit.YAxisList)
                {
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">{0}</td><td style =\" border:solid 1px;\">{1}</td><td style =\" border:solid 1px;\">{2}</td><td style =\" border:solid 1px;\">{3}</td></tr>", HtmlText(yd.MetaData.FieldKey), HtmlText(yd.MetaData.FieldName), yd.AggregateFunction, HtmlText(yd.MetaData.CategoryName));
                }
                // Each settings branch first closes the Y-axis table and then opens its own; if
                // vuType matches neither branch, the Y-axis table is closed by the final append
                // instead.
                if (vuType == "chart")
                {
                    
                    vuConfigError = vuConfigError + "</table><b>Chart Settings</b><br><table style=\" border:solid 1px; border-collapse:collapse;\">";
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">Summation</td><td style =\" border:solid 1px;\">Data Labels</td><td style =\" border:solid 1px;\">Animation</td><td style =\" border:solid 1px;\">Sort Order</td><td style =\" border:solid 1px;\">Stacked</td><td style =\" border:solid 1px;\">Percentage Trend</td></tr>");
                    // All values come from dtoVisualUnit.ChartSettings, so this branch needs that
                    // object to be non-null.
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">{0}</td><td style =\" border:solid 1px;\">{1}</td><td style =\" border:solid 1px;\">{2}</td><td style =\" border:solid 1px;\">{3}</td><td style =\" border:solid 1px;\">{4}</td><td style =\" border:solid 1px;\">{5}</td><td style =\" border:solid 1px;\">{6}</td></tr>", dtoVisualUnit.ChartSettings.ShowChartSummation, dtoVisualUnit.ChartSettings.ShowChartDataLabel, dtoVisualUnit.ChartSettings.ShowChartAnimation, dtoVisualUnit.ChartSettings.ChartSortOrder, dtoVisualUnit.ChartSettings.ShowStacked,dtoVisualUnit.ChartSettings.ShowChartZeroValue,dtoVisualUnit.ChartSettings.showPercentageTrend);
                }
                if (vuType == "table")
                {
                    vuConfigError = vuConfigError + "</table><b>Table Settings</b><br><table style=\" border:solid 1px; border-collapse:collapse;\">";
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">ZeroValues</td><td style =\" border:solid 1px;\">Percentages</td><td style =\" border:solid 1px;\">GrandTotalRow</td><td style =\" border:solid 1px;\">GrandTotalCol</td><td style =\" border:solid 1px;\">EmptyRows</td><td style =\" border:solid 1px;\">RepeatedRows</td><td style =\" border:solid 1px;\">SubTotals</td></tr>");
                    // All values come from dtoVisualUnit.TableSettings, so this branch needs that
                    // object to be non-null.
                    vuConfigError += string.Format("<tr><td style =\" border:solid 1px;\">{0}</td><td style =\" border:solid 1px;\">{1}</td><td style =\" border:solid 1px;\">{2}</td><td style =\" border:solid 1px;\">{3}</td><td style =\" border:solid 1px;\">{4}</td><td style =\" border:solid 1px;\">{5}</td><td style =\" border:solid 1px;\">{6}</td></tr>", dtoVisualUnit.TableSettings.ShowTableZeroValues, dtoVisualUnit.TableSettings.ShowTablePercentages, dtoVisualUnit.TableSettings.ShowGrandTotalRow, dtoVisualUnit.TableSettings.ShowGrandTotalCol, dtoVisualUnit.TableSettings.ShowNullOrEmpty, dtoVisualUnit.TableSettings.ShowRepeatedRows, dtoVisualUnit.TableSettings.ShowSubTotals);
                }
                // Closes whichever table is still open and the wrapping div opened with the
                // Measures table.
                vuConfigError = vuConfigError + "</table></div>";
            }
            return vuConfigError;
        }

        /// <summary>
        /// Produces the DataTable column name for a measure, which SmartSortDataTable uses in its
        /// ASC and DESC sort expressions. Custom joins field name and business parameter id with an
        /// underscore, e.g. FieldName "Revenue" with BusinessParameterId 12 gives "Revenue_12".
        /// SingleValue joins the report name and report id the same way. Any other subtype places
        /// the prefix returned by RunVUHelper.GetAggregateFunctionName_ext directly before the
        /// field name.
        /// </summary>
        protected static string GetRawAggregratedMeasureName(DTO_VisualUnitDetail vuDetail)
        {
            switch (vuDetail.AxisSubType)
            {
                case Helper.AxisSubType.Custom:
					return string.Format("{0}_{1}", vuDetail.MetaData.FieldName, vuDetail.BusinessParameterId);
				case Helper.AxisSubType.SingleValue:
					return string.Format("{0}_{1}", vuDetail.SingleValueReport.Name, vuDetail.SingleValueReportId);
                default:
					return string.Format("{0}{1}", RunVUHelper.GetAggregateFunctionName_ext(vuDetail.AggregateFunction, "", " "), vuDetail.MetaData.FieldName);
			}
		}

        /// <summary>
        /// None returns "-". Otherwise the phrase is joined to targetValue with a space, e.g. Above
        /// with "100" gives "Aim to exceed 100". A target type not listed in the switch leaves the
        /// phrase empty, so the result is " 100" with a leading space.
        /// </summary>
        public static string GetVisualUnitTargetTypeText(Helper.TargetType targetType, string targetValue) {
            if (targetType == Helper.TargetType.None) {
                return "-";
            }
            else {
                string targetTypeText = string.Empty;

                switch (targetType) {
                    case Helper.TargetType.Under:
                        targetTypeText = "Stay under";
                        break;
                    case Helper.TargetType.NearTo:
                        targetTypeText = "Stay close to";
                        break;
                    case Helper.TargetType.Above:
                        targetTypeText = "Aim to exceed";
                        break;
                }

                return string.Format("{0} {1}", targetTypeText, targetValue);
            }
        }
                 

        /// <summary>
        /// Works out the effective data type before formatting. Custom measures take the business
        /// parameter's type, and single-value-report measures take the type of the report's first
        /// measure, so that report needs at least one measure. All other types are passed to
        /// RunVUHelper.GetFormattedDataPoint unchanged, along with the zero and granularity flags.
        /// </summary>
        protected static string GetFormattedMeasureDataPoint(DTO_VisualUnitDetail vuDetail, double dataPoint, bool showzero = true, bool onlyShow2LevelGranularity = false)
        {
            Helper.HLDataType type = vuDetail.MetaData.DataType;
            switch (type)
            {
                case Helper.HLDataType.Custom:
                    type = vuDetail.BusinessParameter.DataType;
                    break;
                case Helper.HLDataType.SingleValueReport:
                    type = vuDetail.SingleValueReport.MeasureList[0].MetaData.DataType;
                    break;
            }
            return RunVUHelper.GetFormattedDataPoint(type, dataPoint, showzero, onlyShow2LevelGranularity);
        }

        /// <summary>
        /// The checks run in order and the first that fails returns "vu-no-drill-cell":
        /// drill-through switched off on the unit ("N"), a computed fact table, a dimension with no
        /// DrillThruType, then the user's DrillThru permission. Only a unit that passes every check
        /// gets "vu-drill-cell".
        /// </summary>
        private static string GetDrillThruCSS(DTO_VisualUnit vu, string FactTableName, DTO_VisualUnitDetail dtoVUDetailDim,
                                                string dimDataPoint, DTO_User userContext)
        {
            Boolean isZero = isDimDataPointZero(dimDataPoint);
            if (vu.AllowDrillThru == "N") return "vu-no-drill-cell";
            if (Helper.IsComputed(FactTableName)) return "vu-no-drill-cell";
            if (string.IsNullOrEmpty(dtoVUDetailDim.MetaData.DrillThruType)) return "vu-no-drill-cell";
            // If the permission lookup throws, the exception is swallowed and the cell is treated
            // as not drillable.
            try
            {
                Boolean isDrillThruAllowed = userContext.IsFeatureAllowed(Helper.HLOperation.DrillThru);
                if (!isDrillThruAllowed)
                {
                    return "vu-no-drill-cell";
                }
            }
            catch (Exception)
            {
                return "vu-no-drill-cell";
            }
            return "vu-drill-cell";
        }
        /// <summary>
        /// A bin with a positive Id and a non-empty BinFieldName gives "FieldName BinFieldName"
        /// with the bin part trimmed, e.g. "Order Date" and " Month " give "Order Date Month". A
        /// bin with a negative Id puts the bin Name first, as in "BinName FieldName". A missing
        /// bin, or one with Id 0, returns the plain field name.
        /// </summary>
        protected static string GetBinnedFieldName(DTO_VisualUnitDetail dtoVUDetail)
        {
            string binnedFieldName = string.Empty;
            if (dtoVUDetail != null)
            {
                if (dtoVUDetail.MetaDataBin != null)
                {
                    if (dtoVUDetail.MetaDataBin.Id > 0)
                    {
                        binnedFieldName = dtoVUDetail.MetaDataBin.BinFieldName;
                    }
                }
            }
            if (!string.IsNullOrEmpty(binnedFieldName))
            {
                return string.Format("{0} {1}", dtoVUDetail.MetaData.FieldName, binnedFieldName.Trim());
            }
            // Reached only when the positive-Id path produced no name, so a negative Id flips the
            // order to bin name first.
            if (dtoVUDetail.MetaDataBin != null && dtoVUDetail.MetaDataBin.Id < 0) return dtoVUDetail.MetaDataBin.Name + " " + dtoVUDetail.MetaData.FieldName;
            return dtoVUDetail.MetaData.FieldName;
        }
        
        /// <summary>
        /// Asc and Desc sort by the first measure's raw aggregated column. Every other sort order
        /// sorts by the dimension: by bin group number when the bin defines one, otherwise by the
        /// binned dimension name or the formatted first measure, chosen by data type. Every path
        /// except the group-number sort reads vu.MeasureList[0].
        /// </summary>
        protected static DataTable SmartSortDataTable(DataTable dtVUData, DTO_VisualUnit vu,
                                                           DTO_VisualUnitDetail dtoVUDetail, DTO_ChartSettings chartSettings,
                                                            string filterexp = "")
        {
            DataTable dtSort = null;
            switch (chartSettings.ChartSortOrder)
            {
                case Helper.SortOrder.Asc:
                    dtSort = SortDataTable(dtVUData, string.Format("{0} {1}", GetRawAggregratedMeasureName(vu.MeasureList[0]), "ASC"), filterexp);
                    break;
                case Helper.SortOrder.Desc:
                    dtSort = SortDataTable(dtVUData, string.Format("{0} {1}", GetRawAggregratedMeasureName(vu.MeasureList[0]), "DESC"), filterexp);
                    break;
                default:
                    // The dimension's column name, which includes any bin, as built by
                    // GetBinnedFieldName.
                    string binnedFieldName = GetBinnedFieldName(dtoVUDetail);
                    Helper.HLDataType dataType = Helper.HLDataType.Unknown;
                    if (dtoVUDetail.MetaDataBin != null)
                    {
                        if (!string.IsNullOrEmpty(dtoVUDetail.MetaDataBin.SqlGroupNumber))
                        {
                            // Returns early, so a bin with a SqlGroupNumber bypasses the data-type
                            // rules below.
                            dtSort = SortDataTableUsingGroupNumber(dtVUData, string.Format("{0}", binnedFieldName), filterexp);
                            return dtSort;
                        }
                        // The bin's own data type, when known, takes precedence over the field's
                        // type; the field's type is used only when the bin's is Unknown or there
                        // is no bin.
                        if (dtoVUDetail.MetaDataBin.DataType != Helper.HLDataType.Unknown) dataType = dtoVUDetail.MetaDataBin.DataType;
                    }
                    if (dataType == Helper.HLDataType.Unknown) dataType = dtoVUDetail.MetaData.DataType;
                    switch (dataType)
                    {
                        case Helper.HLDataType.DateAndTime:
                        case Helper.HLDataType.DateOnly:
                        case Helper.HLDataType.Decimal:

                        case Helper.HLDataType.Integer:
                        case Helper.HLDataType.TimeOnly:
                        case Helper.HLDataType.TrueFalse:
                        case Helper.HLDataType.Week:
                        case Helper.HLDataType.YearMonth:
                        case Helper.HLDataType.Char:
                        case Helper.HLDataType.YearQuarter:
                        case Helper.HLDataType.DateRange:
                            // The listed types sort ascending by the dimension column itself.
                            dtSort = SortDataTable(dtVUData, string.Format("{0} {1}", binnedFieldName, "ASC"), filterexp);
                            break;
                        default:
                            // Types not listed sort by the formatted first measure. This branch
                            // runs only when ChartSortOrder is neither Asc nor Desc, so
                            // GetSortOrder, given non-null chartSettings and the Chart view type,
                            // returns "ASC" here.
                            dtSort = SortDataTable(dtVUData, string.Format("{0} {1}", RunVUHelper.GetFormattedMeasureName(vu.MeasureList[0]),
                               GetSortOrder(Helper.SortOrderViewType.Chart, dtoVUDetail, dtoVUDetail.MetaData.DataType, chartSettings)),
                               filterexp);
                            break;
                    }
                    break;
            }
            return dtSort;
        }
        /// <summary>
        /// Adds the class "sorter-false" to every "&lt;th " header except the first. It inserts the
        /// text 7 characters past the start of the next "class" after each header, just after
        /// class=' , e.g. &lt;th class='x'&gt; becomes &lt;th class='sorter-false x'&gt;. Each new
        /// search starts 20 characters past the previous header start so it lands after that
        /// header's "&lt;th ". Each header after the first needs a class attribute for this to
        /// work.
        /// </summary>
        public static string LockSorting(string data)
        {
            int index = data.IndexOf("<th ");
            // Starting 20 characters past the first header skips it, so the first column is never
            // changed.
            index = data.IndexOf("<th ", index + 20);
            while (index != -1)
            {
                data = data.Substring(0, data.IndexOf("class", index) + 7) + "sorter-false " + data.Substring(data.IndexOf("class", index) + 7);
                index = data.IndexOf("<th ", index + 20);
            }
            return data;

        }

        /// <summary>
        /// The default is DESC for TrueFalse or Decimal fields and ASC otherwise. Non-null
        /// chartsettings replace it: DESC only for Desc, ASC for anything else. For tables with a
        /// bin, a Desc bin gives DESC, but TrueFalse and Decimal fields are then forced to ASC. For
        /// example, a Decimal field in a table with an Asc bin starts at DESC and ends at ASC,
        /// while the same field without a bin stays DESC.
        /// </summary>
        protected static string GetSortOrder(Helper.SortOrderViewType viewerType, DTO_VisualUnitDetail dtoVUDetail,
          Helper.HLDataType datatype = Helper.HLDataType.DateRange, DTO_ChartSettings chartsettings = null)
        {
            string SortOrder = (dtoVUDetail.MetaData.DataType == Helper.HLDataType.TrueFalse || dtoVUDetail.MetaData.DataType == Helper.HLDataType.Decimal) ? "DESC" : "ASC";
            // Any non-Desc chart sort order, including values other than Asc, yields ASC here.
            if (chartsettings != null) SortOrder = chartsettings.ChartSortOrder == Helper.SortOrder.Desc ? "DESC" : "ASC";
            if (viewerType == Helper.SortOrderViewType.Table)
            {
                if (dtoVUDetail != null)
                {
                    if (dtoVUDetail.MetaDataBin != null)
                    {
                        SortOrder = dtoVUDetail.MetaDataBin.SortOrder == Helper.SortOrder.Desc ? "DESC" : SortOrder;

                        if (dtoVUDetail.MetaData.DataType == Helper.HLDataType.TrueFalse || dtoVUDetail.MetaData.DataType == Helper.HLDataType.Decimal) SortOrder = "ASC";
                    }
                }
            }
            return SortOrder;
        }

        /// <summary>
        /// Sum, Minimum and Maximum read the named column of each row, with DBNull counted as 0.
        /// Count and every other function return 0. For example, values 5, DBNull and 3 give Sum 8,
        /// Minimum 0 and Maximum 5. For an empty array Sum returns 0, while Min and Max throw
        /// InvalidOperationException, as Enumerable.Min and Max do for an empty sequence of
        /// doubles.
        /// </summary>
        protected static double GetGrandValue(Helper.HLAggregateFunction aggrFunction, string aggrMeasureName, DataRow[] dataRows)
        {
            double dataPoint = 0;
            switch (aggrFunction)
            {
                case Helper.HLAggregateFunction.Sum:
                    dataPoint = dataRows.AsEnumerable().Sum(x => (x[aggrMeasureName] == DBNull.Value) ? 0 : Convert.ToDouble(x[aggrMeasureName]));
                    break;
                case Helper.HLAggregateFunction.Count:
                    dataPoint = 0;
                    break;
                case Helper.HLAggregateFunction.Minimum:
                    dataPoint = dataRows.AsEnumerable().Min(x => (x[aggrMeasureName] == DBNull.Value) ? 0 : Convert.ToDouble(x[aggrMeasureName]));
                    break;
                case Helper.HLAggregateFunction.Maximum:
                    dataPoint = dataRows.AsEnumerable().Max(x => (x[aggrMeasureName] == DBNull.Value) ? 0 : Convert.ToDouble(x[aggrMeasureName]));
                    break;
                default:
                    dataPoint = 0;
                    break;
            }
            return dataPoint;
        }

        /// <summary>
        /// The output is displayColumn with tildes removed, taken from the value member of
        /// RunVUHelper.RemoveTildeChar's result.
        /// </summary>
        protected static string GetSortedColumnForDisplay(int visualUnitId, bool isFixed, string displayColumn, string sortColumnName, RunVisualUnitWithId clientDtoRequest)
        {
            StringBuilder sbOutput = new StringBuilder();
            sbOutput.Append(RunVUHelper.RemoveTildeChar(displayColumn).value);
            return sbOutput.ToString();
        }

        /// <summary>
        /// Every column is typed as string except a DateRange field whose bin has a non-zero Id and
        /// whose SqlDataType is DateTime_, which gets DateTime.
        /// </summary>
        protected static Type GetColumnType(DTO_VisualUnitDetail dtoVUDetail)
        {
            Type columnType = typeof(string);
            switch (dtoVUDetail.MetaData.DataType)
            {
                case Helper.HLDataType.DateRange:
                    if (dtoVUDetail.MetaDataBin != null
                        && dtoVUDetail.MetaDataBin.Id != 0)
                    {
                        if (dtoVUDetail.MetaDataBin.SqlDataType == Helper.SqlDataType.DateTime_)
                        {
                            columnType = typeof(DateTime);
                        }
                    }
                    break;
            }
            return columnType;
        }

        /// <summary>
        /// Copies one field from the source row to the destination row. Most types are copied as
        /// text, and an empty value, including DBNull (whose ToString is empty), becomes
        /// "(unknown)". DateRange fields are copied as the raw value with no placeholder, so a
        /// DateTime column from GetColumnType receives a DateTime.
        /// </summary>
        protected static void SetColumnData(DTO_VisualUnitDetail dtoVUDetail, DataRow dataRowSource, DataRow dataRowDestination, string fieldName)
        {
            Boolean viewIsNew = true;
            string dataPoint;
            switch (dtoVUDetail.MetaData.DataType)
            {
                default:
                    dataPoint = dataRowSource[fieldName].ToString();
                    if (string.IsNullOrEmpty(dataPoint))
                    {
                        dataPoint = "(unknown)";
                    }
                    dataRowDestination[fieldName] = dataPoint;
                    break;
                // The inner switch decides only which line performs the copy. Both paths assign
                // the raw source value, so every DateRange cell is copied unchanged whatever the
                // bin's data type.
                case Helper.HLDataType.DateRange:
                    if (dtoVUDetail.MetaDataBin != null
                        && dtoVUDetail.MetaDataBin.Id != 0)
                    {
                        switch (dtoVUDetail.MetaDataBin.DataType)
                        {
                            case Helper.HLDataType.Null:
                            case Helper.HLDataType.Char:
                            case Helper.HLDataType.DateAndTime:
                            case Helper.HLDataType.DateOnly:
                            case Helper.HLDataType.Integer:
                            case Helper.HLDataType.DateRange:
                            case Helper.HLDataType.YearQuarter:
                            case Helper.HLDataType.Week:
                                dataRowDestination[fieldName] = dataRowSource[fieldName];
                                viewIsNew = false;
                                break;
                            default:
                                viewIsNew = true;
                                break;
                        }
                    }
                    if (viewIsNew)
                    {
                        dataRowDestination[fieldName] = dataRowSource[fieldName];
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// Forwards to the fuller overload, passing true and false as the two boolean arguments
        /// that follow dataPoint, along with forcesortindex and isFormatting unchanged.
        /// </summary>
        protected static DTO_SortPair GetFormattedDimensionDataPoint(DTO_VisualUnitDetail dtoVUDetail, string dataColumn, string dataPoint, long? forcesortindex = null, bool isFormatting = false)
        {
            return GetFormattedDimensionDataPoint(dtoVUDetail, dataColumn, dataPoint, true, false, forcesortindex, isFormatting);
        }
    }
}
