/*
 * Helpers that turn visual-unit data into display text: a measure name built from the data type
 * and aggregate function, "index~value" strings split into sort pairs, and numeric data points
 * formatted by HLDataType. GetFormattedDataPoint hands durations to FormatHLDurationValue and
 * money to FormatHLMoneyValue. GetFormattedMeasureName uses GetAggregateFunctionName_ext.
 * ParseTrToCells reads an HTML table row into cell DTOs, with optional drill-through JSON. The
 * methods are static and share no state, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using static ValtaTo.Utilities.Helper;
using ValtaTo.DataTransferObjects;
using System.Globalization;
using ValtaTo.BusinessLayer.Utils.FoundationsResponse;
using Newtonsoft.Json;
using HtmlAgilityPack;
using DrillThruDP = ValtaTo.BusinessLayer.Utils.FoundationsResponse.DrillThruDP;

namespace ValtaTo.BusinessLayer.Utils
{
    public static class RunVUHelper
    {
        /// <summary>
        /// Get formatted Measure name suitable to send in v1.0 Fiddle Chart
        /// </summary>
        /// <param name="vuDetail"></param>
        /// <returns></returns>
        public static string GetFormattedMeasureName(DTO_VisualUnitDetail vuDetail)
        {
            string name = string.Empty;

            // The Duration case and the default case build the same text. For example, aggregate
            // Sum on field "Amount" gives "Sum Amount", while aggregate None gives just "Amount".
            switch (vuDetail.MetaData.DataType)
            {
                case HLDataType.Duration:
                    name = string.Format("{0}{1}", 
                                GetAggregateFunctionName_ext(vuDetail.AggregateFunction, "", " "), 
                                vuDetail.MetaData.FieldName);
                    break;
                case HLDataType.SingleValueReport:
                    name = string.Format("{0}", vuDetail.SingleValueReport.Name);
                    break;
                case HLDataType.BusinessParameter:
                    // The result is the business parameter's name alone, because the format string
                    // has only the {0} placeholder.
                    name = string.Format("{0}", vuDetail.BusinessParameter.Name, vuDetail.MetaData.FieldName);
                    break;
                default:
                    {
                        name = string.Format("{0}{1}",
                                GetAggregateFunctionName_ext(vuDetail.AggregateFunction, "", " "),
                                vuDetail.MetaData.FieldName);
                        break;
                    }
            }

            return name;
        }

        public static string GetAggregateFunctionName_ext(HLAggregateFunction aggrfn, string addprefix, string addsuffix)
        {
            // None gives an empty string with no prefix or suffix. Any other value gives its enum
            // name wrapped in them, so Avg with "" and " " gives "Avg ".
            return (aggrfn == HLAggregateFunction.None ? "" : (addprefix + aggrfn.ToString() + addsuffix));
        }

        /// <summary>
        /// Frontend displays Index~Value for dimension data points to maintain sort order
        /// ~value is removed and only the Value is sent
        /// </summary>
        /// <param name="dataPoint"></param>
        /// <returns></returns>
        public static DTO_SortPair RemoveTildeChar(string dataPoint)
        {
            var dp = new DTO_SortPair();

            var newDataPoint = dataPoint;
            // With no tilde the whole input is the value and the index keeps its default.
            dp.value = newDataPoint;

            // split by ~ char
            Match m = Regex.Match(dataPoint, @"([-]*[0-9]*)~(.*)", RegexOptions.IgnoreCase);

            // The match begins at the first "~" that can be reached. "5~a~b" gives index 5 and
            // value "a~b". In "abc~def" the digit group matches empty just before the tilde, so
            // the value is "def" and the text before the tilde is dropped.
            if (m.Success)
            {
                long idx = 0;

                // An empty digit group or a number too large for a long fails the parse and leaves
                // the index at its default.
                if (long.TryParse(m.Groups[1].Value, out idx))
                {
                    dp.index = idx;
                }

                newDataPoint = m.Groups[2].Value;
                dp.value = newDataPoint;
            }

            return dp;
        }

        /// <summary>
        /// Get the formatted column value
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dataPoint"></param>
        /// <returns></returns>
        public static string GetFormattedDataPoint(HLDataType hlDataType, double dataPoint, bool showzero, bool onlyShow2LevelGranularity = false)
        {
            // Both comparisons are false for zero and for NaN, so either one gives "-" when
            // showzero is false.
            if (!showzero)
                if (!(dataPoint < 0) && !(dataPoint > 0))
                    return "-";

            string dataPointStr = string.Empty;

            // Percentages are max 2 decimal places
            // Standard measures such as count and sums are also 2 decimal places
            switch (hlDataType)
            {
                case HLDataType.Percent:
                    // Values below 5 keep two decimals, so 3.456 gives "3.46", while 12.7 gives
                    // "13". The current culture sets the decimal separator.
                    if (dataPoint < 5)
                    {
                        dataPointStr = string.Format("{0:F2}", dataPoint);
                    }
                    else
                    {
                        dataPointStr = string.Format("{0:F0}", dataPoint);
                    }
                    break;

                case HLDataType.Count:
                    // The "#,#" format renders zero as an empty string, which is why zero has its
                    // own branch.
                    if (dataPoint == 0)
                    {
                        dataPointStr = "0";
                    }
                    else
                    {
                        // The value is grouped with invariant commas and rounded to a whole
                        // number, so 1234567.4 gives "1,234,567".
                        dataPointStr = dataPoint.ToString("#,#", CultureInfo.InvariantCulture);
                    }
                    break;
                case HLDataType.Double:
                    if (dataPoint == 0)
                    {
                        dataPointStr = "0";
                    }
                    else
                    {
                        // Values under 1000, negatives included, get two decimals. Values of 1000
                        // and up become grouped integers, so 2500.6 gives "2,501".
                        if (dataPoint < 10)
                        {
                            dataPointStr = string.Format("{0:0.00}", dataPoint);
                        }
                        else if (dataPoint < 1000)
                            dataPointStr = string.Format("{0:0.00}", dataPoint);
                        else if (dataPoint > 100)
                            dataPointStr = dataPoint.ToString("#,#", CultureInfo.InvariantCulture);
                        else dataPointStr = string.Format("{0:0}", dataPoint);
                    }
                    // This drops an all-zero fraction, so 0.001 first formats as "0.00" and then
                    // becomes "0".
                    if (dataPointStr.EndsWith(".00"))
                    {
                        dataPointStr = dataPointStr.Replace(".00", "");
                    }
                    break;
                case HLDataType.Ratio:
                    // The value is not multiplied by 100, so 12.34 gives "12.3%".
                    dataPointStr = string.Format("{0:0.0}", dataPoint) + "%";
                    break;
                case HLDataType.Currency:
                    dataPointStr = string.Format("{0:0.00}", dataPoint);
                    break;
                case HLDataType.Duration:
                    // The input is in seconds. The sign is removed before the split and shown
                    // later as a "- " prefix. The parts are not zero-padded. 90061 gives "1d:1h"
                    // and 3725 gives "1h:2m".
                    if (onlyShow2LevelGranularity)
                    {
                        //
                        // supporting only 2 levels of granularity tp verify a client inconsistency
                        //
                        bool minusSign = (dataPoint < 0) ? true : false;
                        if (minusSign)
                            dataPoint = 0 - dataPoint;
                        var days = Math.Floor(dataPoint / 86400);
                        if (days > 0)
                        {
                            dataPointStr = string.Format("{0}{1}d:{2}h", (minusSign ? "- " : ""), days, Math.Floor((dataPoint % 86400) / 3600));
                        }
                        else if (Math.Floor((dataPoint % 86400) / 3600) > 0)
                        {
                            dataPointStr = string.Format("{0}{1}h:{2}m", (minusSign ? "- " : ""), Math.Floor((dataPoint % 86400) / 3600), Math.Floor((dataPoint % 3600) / 60));
                        }
                        else
                        {
                            // Under an hour the seconds are floored, so 125.7 gives "2m:5s".
                            dataPointStr = string.Format("{0}{1}m:{2}s", (minusSign ? "- " : ""), Math.Floor(((dataPoint % 86400) % 3600) / 60), Math.Floor(((dataPoint % 86400) % 3600) % 60));
                        }
                    }
                    else
                    {
                        dataPointStr = FormatHLDurationValue(dataPoint);
                    }
                    break;
                case HLDataType.Money:
                    dataPointStr = FormatHLMoneyValue(dataPoint);
                    break;
                case HLDataType.Age:
                    // The input is a number of days. The floored year count only picks the branch;
                    // the shown quotient is not rounded. 730 gives "2 yrs", 400 gives about
                    // "1.0959 yrs" with more digits, and 45 gives "1.5 mth". Zero or negative
                    // values fall through to "day".
                    int years = (int)Math.Floor(dataPoint / 365);
                    if (years > 0)
                        dataPointStr = string.Format("{0} yrs", (dataPoint / 365));
                    else if (dataPoint > 30)
                        dataPointStr = string.Format("{0} mth", (dataPoint / 30));
                    else
                        dataPointStr = string.Format("{0} day", dataPoint);
                    break;
                default:
                    // Any other type uses the plain current-culture ToString.
                    dataPointStr = dataPoint.ToString();
                    break;
            }

            return dataPointStr;
        }

        public static string FormatHLMoneyValue(object value)
        {
            // Null, or a value whose text is empty, gives an empty string. Text that is not
            // numeric also gives an empty string.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return string.Empty;
            }
            // The number is parsed with invariant rules and rounded half away from zero to cents,
            // so 12.345 becomes 12.35. It is then shown as currency in
            // AppSettingBL.SafeConfiguredCulture.
            if (decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out decimal number))
            {
                return Math.Round(number, 2, MidpointRounding.AwayFromZero).ToString("C", AppSettingBL.SafeConfiguredCulture);
            }
            return string.Empty;
        }

        public static List<DTO_TableCell> ParseTrToCells(string trHtml)
        {
            var cells = new List<DTO_TableCell>();
            // Null or blank input gives an empty list rather than an error.
            if (string.IsNullOrWhiteSpace(trHtml))
                return cells;


            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(trHtml);

            // "//td" selects every td anywhere in the fragment, including those in nested tables.
            // No match returns null, not an empty collection.
            var tds = htmlDoc.DocumentNode.SelectNodes("//td");
            if (tds == null)
                return cells;

            foreach (var td in tds)
            {
                var innerHtml = td.InnerHtml ?? string.Empty;
                // The cell value is the decoded, trimmed text content, with inner markup removed.
                var value = System.Net.WebUtility.HtmlDecode(td.InnerText ?? string.Empty).Trim();

                var cellId = td.GetAttributeValue("id", string.Empty);
                // A "td_" prefix is removed, so "td_42" gives "42". Ids without the prefix are
                // kept as they are.
                if (!string.IsNullOrEmpty(cellId) && cellId.StartsWith("td_"))
                    cellId = cellId.Substring(3);

                var classes = td.GetAttributeValue("class", string.Empty).Trim();
                // Drill-thru JSON (HTML-encoded)
                var drillAttr = td.GetAttributeValue("data-drillthrudp", null);
                DrillThruDP? drillthru = null;
                if (!string.IsNullOrEmpty(drillAttr))
                {
                    try
                    {
                        var json = System.Net.WebUtility.HtmlDecode(drillAttr).Trim();
                        // After decoding, one pair of surrounding double quotes is removed so the
                        // text left is the JSON object itself.
                        if (json.StartsWith("\"") && json.EndsWith("\""))
                            json = json.Substring(1, json.Length - 2);

                        // A malformed payload is swallowed and leaves drillthru null, so one bad
                        // attribute does not stop the other cells from being parsed.
                        drillthru = JsonConvert.DeserializeObject<DrillThruDP>(json);
                    }
                    catch
                    {
                    }
                }

                cells.Add(new DTO_TableCell { value = value, classes = classes, cellId = cellId, drillThruDP = drillthru });
            }
            return cells;
        }
        public static string FormatHLDurationValue(double seconds, bool forceFormatForDuration = false)
        {
            // Only an exact zero returns here. Fractions below one second reach the check on secs
            // below.
            if (seconds == 0)
                return "00s";

            // The value is floored before the sign is handled, so -0.5 becomes -1 and gives "-
            // 00m:01s". Likewise 0.4 becomes 0 and returns "00s".
            int secs = (int)Math.Floor(seconds);
            bool minusSign = secs < 0;

            if (minusSign)
                secs = 0 - secs;

            int days = secs / 86400;
            int hours = (secs % 86400) / 3600;
            int minutes = ((secs % 86400) % 3600) / 60;
            int remainingSecs = secs % 60;

            if (secs == 0)
            {
                return ("00s");
            }

            // With days present, under three days shows days and hours, so 180000 gives "02d:02h".
            // Three days or more shows days only, such as "05d".
            if (days > 0 && !forceFormatForDuration)
            {
                if (days < 3)
                    return string.Format("{0}{1:00}d:{2:00}h", (minusSign ? "- " : ""), days, hours);
                else return string.Format("{0}{1:00}d", (minusSign ? "- " : ""), days);
            }

            // The forced form always shows all four zero-padded parts, so 3725 gives
            // "00d:01h:02m:05s". Otherwise the value shows hours and minutes if any hours remain,
            // else minutes and seconds.
            if (forceFormatForDuration)
            {
                return string.Format("{0}{1:00}d:{2:00}h:{3:00}m:{4:00}s", (minusSign ? "- " : ""), days, hours, minutes, remainingSecs);
            }
            else if (hours > 0)
                return string.Format("{0}{1:00}h:{2:00}m", (minusSign ? "- " : ""), hours, minutes);
            else return string.Format("{0}{1:00}m:{2:00}s", (minusSign ? "- " : ""), minutes, remainingSecs);
        }
    }
}
