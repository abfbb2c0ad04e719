using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Running a visual unit: the SQL built from its metadata and run.
    /// A report groups its fact table's rows by its dimensions (a bin's expression where one is chosen), one column per
    /// dimension and per measure, named as the report shapes them (the field name, with the bin's suffix; the
    /// aggregate's name before a measure's field name). A drill-through lists the rows behind a data point: the columns
    /// of its drill-through set, a page of them, with the number of rows (TotalRows) and the user's search (@SearchString).
    /// Filters read "[INCLUDE|EXCLUDE] [ANY|ALL] [value__value…]"; "- personalized via user setting -" stands for the
    /// user's own attribute values. Values are written into the SQL as quoted literals, so that the SQL runs alone.
    /// </summary>
    public partial class VisualUnitDAL
    {
        private const string PersonalizedValue = "- personalized via user setting -";
        private static readonly Regex FilterPattern = new Regex(@"^\s*\[(INCLUDE|EXCLUDE)\]\s*\[(ANY|ALL)\]\s*\[(.*)\]\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex MeasureReference = new Regex(@"<m>([0-9]+)</m>");

        public DDTO_RunVisualUnitResult RunVisualUnitWithParams(DTO_User userContext, DDTO_VisualUnit visualUnit, int measureId, bool isDrillThru = false, int drillThruSetId = -1,
            string searchString = "", bool disableSort = false, List<SearchColumnValues> InputSearchList = null, bool skipFetchRowCount = false, string sortColumns = "", string callerType = "")
        {
            DDTO_RunVisualUnitResult result = BuildQuery(visualUnit, measureId, isDrillThru, drillThruSetId, InputSearchList, skipFetchRowCount, sortColumns, disableSort);
            result.SearchString = searchString ?? string.Empty;
            if (visualUnit.BuildQuery)
                return result;
            Stopwatch watch = Stopwatch.StartNew();
            result.VisualUnitData = Query(result.SqlString, new Dictionary<string, object> { { "SearchString", result.SearchString } });
            result.DbTimeInMillisecs = (int)watch.ElapsedMilliseconds;
            if (ConvertToBool(GetNodeConfigurationAppSetting(AppSetting.PerformanceEnabled)))
                Execute("INSERT INTO [VisualUnitPerformance] ([VisualUnitId], [UserId], [DbTimeInMillisecs], [RunOn]) VALUES (@visualUnitId, @userId, @time, @now)",
                    new Dictionary<string, object> { { "visualUnitId", visualUnit.Id }, { "userId", userContext?.Id ?? -1 }, { "time", result.DbTimeInMillisecs }, { "now", DateTime.Now } });
            return result;
        }

        /// <summary>
        /// The SQL of a visual unit (a drill-through's when asked), not run.
        /// </summary>
        public static DDTO_RunVisualUnitResult BuildQuery(DDTO_VisualUnit visualUnit, int measureId, bool isDrillThru, int drillThruSetId,
            List<SearchColumnValues> inputSearchList, bool skipFetchRowCount, string sortColumns, bool disableSort)
        {
            var result = new DDTO_RunVisualUnitResult { SortColumns = sortColumns ?? string.Empty };
            var from = new FromClause();
            DDTO_VisualUnitDetail anchor = visualUnit.MeasureList.FirstOrDefault(m => m.MetaDataId == measureId) ?? visualUnit.MeasureList.FirstOrDefault()
                                           ?? visualUnit.XAxisList.Concat(visualUnit.YAxisList).FirstOrDefault();
            if (isDrillThru)
                return BuildDrillThruQuery(visualUnit, anchor, drillThruSetId, inputSearchList, skipFetchRowCount, result);
            if (anchor == null)
                throw new FoundationsException("The report has no measure or dimension.", "Please add a measure to the report.", false);

            from.SetFact(anchor.MetaData.SqlFactTableName, anchor.MetaData.SqlFactTableAliasName);
            var select = new List<string>();
            var groupBy = new List<string>();
            var orderBy = new List<string>();
            foreach (DDTO_VisualUnitDetail dimension in visualUnit.XAxisList.Concat(visualUnit.YAxisList))
            {
                from.Join(dimension.MetaData);
                string expression = DimensionExpression(dimension);
                select.Add(expression + " AS " + Bracket(DimensionName(dimension)));
                groupBy.Add(expression);
                string group = BinGroupExpression(dimension);
                orderBy.Add(group == null ? expression : "MIN(" + group + ")");
                if (group != null)
                    groupBy.Add(group);
            }
            foreach (DDTO_VisualUnitDetail measure in visualUnit.MeasureList)
            {
                from.Join(measure.MetaData);
                select.Add(MeasureExpression(measure, visualUnit.MeasureList) + " AS " + Bracket(MeasureName(measure)));
            }
            List<string> where = Filters(visualUnit, from, result);
            result.SqlString = "SELECT " + string.Join(", ", select.Distinct()) + " FROM " + from + " WHERE " + (where.Count == 0 ? "1 = 1" : string.Join(" AND ", where))
                               + (groupBy.Count == 0 ? "" : " GROUP BY " + string.Join(", ", groupBy.Distinct()))
                               + (orderBy.Count == 0 || disableSort ? "" : " ORDER BY " + string.Join(", ", orderBy.Distinct()));
            return result;
        }

        private static DDTO_RunVisualUnitResult BuildDrillThruQuery(DDTO_VisualUnit visualUnit, DDTO_VisualUnitDetail measure, int drillThruSetId, List<SearchColumnValues> inputSearchList,
            bool skipFetchRowCount, DDTO_RunVisualUnitResult result)
        {
            DDTO_DrillThruSet drillThruSet = VisualUnitDrillThruDAL.GetDrillThruSet(drillThruSetId, measure?.MetaDataId ?? -1);
            DTO_MetadataDrillThruSet set = drillThruSet == null ? null : MetadataDrillThruDAL.GetMetadataDrillThruSet(drillThruSet.Id, true);
            if (set == null)
                throw new FoundationsException("No drill-through set for the measure.", "Please assign a drill-through set to the measure.", false);
            List<DTO_MetadataDrillThruColumn> columns = MetaDataDAL.GetMetaDataDrillThruColumns(set.Id);
            string setAlias = Query<string>("SELECT [AliasName] FROM [MetaDataTable] WHERE [TableName] = @table", new Dictionary<string, object> { { "table", set.FromTableQuery } })
                .FirstOrDefault() ?? "MDS";
            var from = new FromClause();
            from.SetFact(set.FromTableQuery, setAlias);
            var select = new List<string>();
            var searchable = new List<string>();
            foreach (DTO_MetadataDrillThruColumn column in columns)
            {
                string alias = string.IsNullOrEmpty(column.SqlAliasName1) ? setAlias.ToUpper() : column.SqlAliasName1;
                if (!string.IsNullOrEmpty(column.SqlFactTableName))
                    from.Join(column.SqlTableName1, alias, string.IsNullOrEmpty(column.SqlFactTableAliasName) ? setAlias : column.SqlFactTableAliasName,
                        column.SqlFactTableJoinKey, column.SqlTableName1_PK);
                string expression = alias + "." + Bracket(column.SqlColumnName1);
                select.Add(expression + " AS " + Bracket(column.FieldName));
                searchable.Add(expression);
                SearchColumnValues search = inputSearchList?.FirstOrDefault(s => s.MetadataId == column.MetaDataId && s.MetadataId > 0 && !IsNullOrEmpty(s.InputValue));
                if (search != null)
                    from.Conditions.Add(expression + " LIKE " + Literal("%" + ConvertToString(search.InputValue) + "%"));
            }
            if (select.Count == 0)
                throw new FoundationsException("The drill-through set has no columns.", "Please add columns to the drill-through set.", false);
            result.DrillThruColumns_DataTypes = columns.Select(c => EnumParse<HLDataType>(c.DataType)).ToList();
            result.DrillThruColumns_EmptyColor = columns.Select(c => c.EmptyColor).ToList();
            result.DrillThruColumns_JavascriptTarget = columns.Select(c => c.JavascriptTarget).ToList();

            List<string> where = Filters(visualUnit, from, result);
            where.AddRange(from.Conditions);
            where.Add("(@SearchString = '' OR " + string.Join(" OR ", searchable.Select(e => "CONCAT(" + e + ", '') LIKE CONCAT('%', @SearchString, '%')")) + ")");
            where.Add("( (1 = 1))");
            string order = string.IsNullOrWhiteSpace(result.SortColumns) ? (searchable.First() + " ASC") : result.SortColumns;
            int pageSize = visualUnit.PageSize > 0 ? visualUnit.PageSize : 50;
            int pageNumber = visualUnit.PageNumber > 0 ? visualUnit.PageNumber : 1;
            result.SortColumns = order;
            result.SqlString = "SELECT " + string.Join(", ", select) + (skipFetchRowCount ? "" : ", COUNT(*) OVER () AS TotalRows")
                               + " FROM " + from + " WHERE " + string.Join(" AND ", where)
                               + " ORDER BY " + order + " OFFSET " + ((pageNumber - 1) * pageSize) + " ROWS FETCH NEXT " + pageSize + " ROWS ONLY";
            return result;
        }

        private static List<string> Filters(DDTO_VisualUnit visualUnit, FromClause from, DDTO_RunVisualUnitResult result)
        {
            var where = new List<string>();
            foreach (DDTO_VisualUnitDetail filter in visualUnit.FilterableList)
            {
                Match match = FilterPattern.Match(filter.FilterValue ?? string.Empty);
                if (!match.Success)
                    continue;
                List<string> values = match.Groups[3].Value.Split(new[] { "__" }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()).ToList();
                if (values.Any(v => v == PersonalizedValue || v.Contains("-k36a963-")))
                {
                    values = filter.MetaDataUserAttribute.Select(a => a.FilterValue).Where(v => v != null).ToList();
                    if (values.Count == 0)
                    {
                        result.FilterEmpty = true;
                        where.Add("1 = 0");
                        continue;
                    }
                }
                if (values.Count == 0)
                    continue;
                from.Join(filter.MetaData);
                string condition = DimensionExpression(filter) + " IN (" + string.Join(", ", values.Select(Literal)) + ")";
                where.Add(match.Groups[1].Value.Equals("EXCLUDE", StringComparison.OrdinalIgnoreCase)
                    ? "(NOT " + condition + " OR " + DimensionExpression(filter) + " IS NULL)" : condition);
            }
            return where;
        }

        private static string DimensionExpression(DTO_VisualUnitDetail detail)
        {
            DTO_MetaDataBin bin = detail.MetaDataBin;
            if (bin != null && bin.Id != 0 && !string.IsNullOrEmpty(bin.SqlColumnName))
                return "(" + Template(bin.SqlColumnName, detail.MetaData) + ")";
            return detail.MetaData.SqlAliasName1 + "." + Bracket(detail.MetaData.SqlColumnName1);
        }

        private static string BinGroupExpression(DTO_VisualUnitDetail detail)
        {
            DTO_MetaDataBin bin = detail.MetaDataBin;
            return bin != null && bin.Id != 0 && !string.IsNullOrEmpty(bin.SqlColumnName) && !string.IsNullOrEmpty(bin.SqlGroupNumber)
                ? "(" + Template(bin.SqlGroupNumber, detail.MetaData) + ")" : null;
        }

        private static string MeasureExpression(DDTO_VisualUnitDetail measure, List<DDTO_VisualUnitDetail> measures)
        {
            DTO_MetaData metaData = measure.MetaData;
            if ((measure.AxisSubType == AxisSubType.SingleValue || measure.AxisSubType == AxisSubType.SingleValued) && measure.SVUResult?.VisualUnitData != null)
            {
                object value = GetDataSetRowCount(measure.SVUResult.VisualUnitData) > 0 ? GetDataSetRows(measure.SVUResult.VisualUnitData)[0].ItemArray.LastOrDefault() : null;
                return IsNullOrEmpty(value) ? "NULL" : Literal(ConvertToString(value));
            }
            if (IsComputed(metaData.SqlColumnFunctionText) && !string.IsNullOrEmpty(metaData.SqlColumnFunction))
                return "(" + MeasureReference.Replace(metaData.SqlColumnFunction, reference =>
                {
                    DDTO_VisualUnitDetail part = measures.FirstOrDefault(m => m.MetaData.FieldKey.ToString() == reference.Groups[1].Value && m != measure);
                    return part == null ? "NULL" : "(" + MeasureExpression(part, measures) + ")";
                }) + ")";
            if (!string.IsNullOrEmpty(measure.MetaDataAggregate?.SqlAggregateFunction))
                return Template(measure.MetaDataAggregate.SqlAggregateFunction, metaData);
            string column = metaData.SqlAliasName1 + "." + Bracket(metaData.SqlColumnName1);
            switch (measure.AggregateFunction.ToString().ToUpperInvariant())
            {
                case "SUM": return "SUM(" + column + ")";
                case "MAX":
                case "MAXIMUM": return "MAX(" + column + ")";
                case "MIN":
                case "MINIMUM": return "MIN(" + column + ")";
                case "COUNT": return "COUNT(" + metaData.SqlColumnName1_distinct + " " + column + ")";
                default:
                    return string.IsNullOrEmpty(metaData.SqlColumnFunction)
                        ? "COUNT(" + metaData.SqlColumnName1_distinct + " " + column + ")" : Template(metaData.SqlColumnFunction, metaData);
            }
        }

        private static string DimensionName(DTO_VisualUnitDetail detail)
        {
            DTO_MetaDataBin bin = detail.MetaDataBin;
            if (bin != null && bin.Id > 0 && !string.IsNullOrWhiteSpace(bin.FieldNameSuffix))
                return detail.MetaData.FieldName + " " + bin.FieldNameSuffix.Trim();
            if (bin != null && bin.Id < 0)
                return bin.Name + " " + detail.MetaData.FieldName;
            return detail.MetaData.FieldName;
        }

        private static string MeasureName(DDTO_VisualUnitDetail measure)
        {
            switch (measure.AxisSubType)
            {
                case AxisSubType.Custom:
                    return measure.MetaData.FieldName + "_" + measure.BusinessParameterId;
                case AxisSubType.SingleValue:
                    return (measure.SVUName?.Name ?? measure.MetaData.FieldName) + "_" + measure.SingleValueReportId;
                default:
                    // the aggregate the run takes: the metadata's, which the business layer looked up for the detail's function
                    string aggregate = string.IsNullOrEmpty(measure.MetaDataAggregate?.AggregateFunction) ? measure.AggregateFunction.ToString() : measure.MetaDataAggregate.AggregateFunction;
                    return (aggregate.Equals("None", StringComparison.OrdinalIgnoreCase) ? "" : aggregate + " ") + measure.MetaData.FieldName;
            }
        }

        private static string Template(string template, DTO_MetaData metaData)
        {
            return template.Replace("[AliasName1]", metaData.SqlAliasName1).Replace("[ColumnName1]", metaData.SqlColumnName1).Replace("[FieldName]", metaData.FieldName);
        }

        private static string Bracket(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        private static string Literal(string value)
        {
            return "N'" + value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The fact table and the tables joined to it, each alias once.
        /// </summary>
        private class FromClause
        {
            private string factTable;
            private string factAlias;
            private readonly List<string> joins = new List<string>();
            private readonly HashSet<string> aliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly List<string> Conditions = new List<string>();

            public void SetFact(string table, string alias)
            {
                factTable = table;
                factAlias = string.IsNullOrEmpty(alias) ? table : alias.ToUpper();
                aliases.Add(factAlias);
            }

            public void Join(DTO_MetaData metaData)
            {
                if (!string.Equals(metaData.SqlTableName1, factTable, StringComparison.OrdinalIgnoreCase))
                    Join(metaData.SqlTableName1, metaData.SqlAliasName1, factAlias, metaData.SqlFactTableJoinKey, metaData.SqlTableName1_PK);
            }

            public void Join(string table, string alias, string fromAlias, string foreignKey, string primaryKey)
            {
                if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(foreignKey) || !aliases.Add(alias))
                    return;
                joins.Add("LEFT JOIN " + Bracket(table) + " " + alias + " ON " + fromAlias.ToUpper() + "." + Bracket(foreignKey) + " = " + alias + "." + Bracket(primaryKey));
            }

            public override string ToString()
            {
                return Bracket(factTable) + " " + factAlias + (joins.Count == 0 ? "" : " " + string.Join(" ", joins));
            }
        }
    }
}
