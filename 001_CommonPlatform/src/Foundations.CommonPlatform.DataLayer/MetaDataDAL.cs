/*
 * Reads field metadata and turns it into SQL that lists, counts or fetches the display values of a
 * metadata field, plus the aggregate options for a data type. The list and count methods first run
 * a top-1 lookup that joins MetaDataField, MetaDataPaletteConfiguration and MetadataTable to get
 * the field's source table, display column, join key, alias, SQL filter and data type. HLString
 * and HLUniqueIdentifier fields are then read from their own source table; every other data type
 * is read from the shared vwMetaDataFilter view, keyed by its DataType. GetMetaDataValue relies on
 * GetMetaDataLookUp's ref outputs to build a single-key query. The reader mappers copy row values
 * into DTO_MetaData, and every query runs through BaseDAL.Query with a SQL string and an optional
 * dictionary of named parameters.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using static ValtaTo.Utilities.Helper;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        #region Other Methods
        /// <summary>
        /// Returns display text and key pairs for field metaDataId. filterValueList holds comma- or
        /// space-separated search words. AdditionalCondition is appended directly after the
        /// source-table WHERE clause with no separator, so it must start with its own space and
        /// AND. It is used only for string and unique-identifier fields. metaDataValueType changes
        /// the result only when it is ValueForFilter.
        /// </summary>
        public static List<DTO_MetaDataValue> GetMetaDataValueList(int metaDataId, HLMetaDataValueType metaDataValueType, string filterValueList, string AdditionalCondition)
        {
            // These locals stay null when the lookup finds no row. A null dataType matches neither
            // string type, so the lookup-view branch runs, and concatenating null yields an empty
            // string, giving dm.DataType = ''.
            string tablename = null;
            string dataType = null;
            string columnIdentifier = null;
            string SqlControlFilter = null;
            string aliasName = null;
            string dimensionTableJoinKey = null;



            // When DimensionTableJoinKey is null, isnull falls back to the table's PrimaryKeyName.
            // The table join ignores case and surrounding spaces, deleted fields and
            // configurations are excluded, and top 1 keeps a single row.
            string Query = @"select distinct top 1 
                                        LTRIM(RTRIM(mdf.ColumnName)) as columnname, 
                                        LTRIM(RTRIM(isnull(mdf.DimensionTableJoinKey, mt.PrimaryKeyName))) as dimensiontablejoinkey, 
                                        LTRIM(RTRIM(mdf.TableName)) as tablename, 
                                        LTRIM(RTRIM(mdf.AliasName)) as aliasName, 
                                        mdf.SqlFilter as SqlControlFilter,
                                        m.DataType as datatype 
                                        from MetaDataField mdf 
                                        inner join MetaDataPaletteConfiguration m on m.Fieldkey = mdf.Fieldkey 
                                        inner join MetadataTable mt on UPPER(LTRIM(RTRIM(mt.TableName))) = UPPER(LTRIM(RTRIM(mdf.TableName)))
                                        where mdf.DeletedOn is null  AND m.DeletedOn is null and m.FieldKey=@fieldkey";
            var _params = new Dictionary<string, object> { { "fieldkey", metaDataId } };

            // Only the first returned row is used to fill the locals.
            var metadataFet = BaseDAL.Query<DTO_MetaDataValueTableName>(Query, _params);
            if (metadataFet.Count() > 0)
            {
                tablename = Helper.ConvertToString(metadataFet[0].tablename).Trim();
                aliasName = Helper.ConvertToString(metadataFet[0].aliasName).Trim();
                dataType = Helper.ConvertToString(metadataFet[0].datatype).Trim();
                columnIdentifier = Helper.ConvertToString(metadataFet[0].columnname).Trim();
                SqlControlFilter = Helper.ConvertToString(metadataFet[0].SqlControlFilter).Trim();
                dimensionTableJoinKey = Helper.ConvertToString(metadataFet[0].dimensiontablejoinkey).Trim();
            }


            string Sql = string.Empty;
            // The data type picks the source. String and unique-identifier fields query their
            // configured dimension table; all other types query vwMetaDataFilter.
            if (dataType == HLDataType.HLString.ToString() || dataType == HLDataType.HLUniqueIdentifier.ToString()) // get info from our tables
            {
                // The configured column becomes DisplayText and the join key becomes KeyValue.
                // DisplayOrder is fixed at 0, so these rows are ordered by text later. An empty
                // alias becomes dm, which lets the filter code below prefix columns. Example:
                // table DimRegion, no alias, column RegionName, key RegionId gives "... RegionName
                // as DisplayText ... RegionId as KeyValue from DimRegion dm where Available=1".
                Sql = "select  '" + dataType + "' as DataType ,"
                                    + columnIdentifier + " as DisplayText , 0 as DisplayOrder ,"
                                    + dimensionTableJoinKey + " as KeyValue "
                                    + " from " + tablename + " " + (Helper.IsNullOrEmpty(aliasName) ? "dm" : aliasName) + "  where Available=1 "
                                    + (SqlControlFilter != string.Empty ? "AND " + SqlControlFilter : "")
                                    + AdditionalCondition;

            }
            else // lookup table - get info trom lookup tables
            {
                // Overwriting these locals makes the shared filter and ordering code below target
                // the view's DisplayText column through alias dm. Rows with HideInPalette set are
                // excluded.
                columnIdentifier = "DisplayText";
                tablename = "vwMetaDataFilter";
                dimensionTableJoinKey = "Id";
                aliasName = "dm";
                Sql = " select "
                                    + "  dm.DataType as DataType, "
                                    + "  dm." + columnIdentifier + " as DisplayText , "
                                    + "  dm.DisplayOrder as DisplayOrder, "
                                    + "  dm." + dimensionTableJoinKey + " as KeyValue "
                                    + " from " + tablename + " dm where dm.Available = 1 and dm.DataType = '" + dataType + "' and HideInPalette=0 ";
            }
            // Each search word becomes a LIKE '%word%' test on the display column. The tests are
            // joined with OR inside a single "AND ( ... )". Words are trimmed and passed through
            // Helper.Replace with ReplaceType.SQL before being quoted into the text.
            if (!string.IsNullOrWhiteSpace(filterValueList))
            {
                Sql += " AND ( ";
                var filterClause = string.Empty;
                var outerFilterClause = string.Empty;
                var filterWords = filterValueList.Trim().Split(',').ToList();
                // A comma anywhere in the list means splitting on commas only, so "new
                // york,boston" gives the phrases "new york" and "boston". An empty piece, as in
                // "a,", gives LIKE '%%', which matches every row.
                if (filterWords.Count > 1)
                {
                    foreach (var word in filterWords)
                    {
                        // SuffixString receives the clause built so far and supplies the OR
                        // separator between word tests.
                        filterClause += SuffixString(filterClause, " OR ");
                        filterClause += " ( " + (Helper.IsNullOrEmpty(aliasName) ? "dm." : aliasName + ".") + columnIdentifier;
                        filterClause += " LIKE '%" + Helper.Replace(word.Trim(), Helper.ReplaceType.SQL) + "%' ";
                        filterClause += " ) ";
                    }
                }
                else
                {
                    // Without a comma the list is split on single spaces, so "new york" gives two
                    // words. Doubled spaces produce an empty word, and its '%%' test matches
                    // everything.
                    var wordArr = filterValueList.Trim().Split(' ').ToList();
                    foreach (var word in wordArr)
                    {
                        filterClause += SuffixString(filterClause, " OR ");
                        filterClause += " ( " + (Helper.IsNullOrEmpty(aliasName) ? "dm." : aliasName + ".") + columnIdentifier;
                        filterClause += " LIKE '%" + Helper.Replace(word.Trim(), Helper.ReplaceType.SQL) + "%' ";
                        filterClause += " ) ";
                    }
                }
                Sql += filterClause + " ) ";
            }

            // In filter mode, string and unique-identifier fields get one extra row from UNION
            // when the field's palette configuration has ShowUserSettingsFilter = 'Y'. That row
            // carries fixed text and KeyValue 900001. It comes after the word filter, so the
            // filter does not apply to it, and UNION also drops duplicate rows.
            if (metaDataValueType == HLMetaDataValueType.ValueForFilter)
            {
                if (dataType == HLDataType.HLString.ToString() || dataType == HLDataType.HLUniqueIdentifier.ToString())
                {
                    Sql += @" UNION 
                        SELECT M.Datatype, '- personalized via user setting -' as DisplayText, 
                        0 as DisplayOrder, '900001' as KeyValue 
                        FROM MetaDataPaletteConfiguration M
	                        WHERE M.DeletedOn is null AND FieldKey = " + metaDataId.ToString() + " AND ShowUserSettingsFilter = 'Y'";
                }
            }
            // Only the ordering values are sent as named parameters. The filter words above are
            // placed inline in the SQL text.
            var orderParams = new Dictionary<string, object>();
            if (dataType == HLDataType.HLString.ToString() || dataType == HLDataType.HLUniqueIdentifier.ToString())
            {
                // The capturing group in the split pattern keeps the separators. Whitespace pieces
                // are dropped, but commas stay as elements, which lets the next line detect them.
                // For example, "north,south" splits into north, comma, south.
                var stWords = string.IsNullOrWhiteSpace(filterValueList) ? new List<string>() : Regex.Split(filterValueList.Trim(), @"(\s|,)").Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                if (stWords.Count > 0)
                {
                    // When a comma is present, the words come from a plain comma split and are not
                    // trimmed. "north, south" therefore yields "north" and " south", and @orderAll
                    // becomes "north,  south".
                    stWords = (stWords.Contains(",")) ? filterValueList.Trim().Split(',').ToList() : stWords;
                    orderParams["orderAll"] = String.Join(", ", stWords);
                    // The whole query, including any UNION, is wrapped in derived table vl so the
                    // CASE ranking can refer to the output column DisplayText. Rank 1 is an exact
                    // match of all words joined with ", ". Rank 2 contains both of the first two
                    // words, rank 3 contains either, and rank 4 is everything else. Ties are
                    // sorted by text.
                    Sql = "SELECT * FROM (" + Sql + ") vl";
                    Sql += " ORDER BY CASE";
                    Sql += $" WHEN DisplayText = @orderAll THEN 1";
                    // Ranks 2 and 3 use only the first two words and apply only when there are at
                    // least two. With one word, each row ranks 1 or 4.
                    if (stWords.Count > 1)
                    {
                        orderParams["orderWord0"] = stWords[0];
                        orderParams["orderWord1"] = stWords[1];
                        Sql += $" WHEN DisplayText LIKE '%' + @orderWord0 + '%' AND DisplayText LIKE '%' + @orderWord1 + '%' THEN 2";
                    }
                    if (stWords.Count > 1)
                    {
                        Sql += $" WHEN DisplayText LIKE '%' + @orderWord0 + '%' OR DisplayText LIKE '%' + @orderWord1 + '%' THEN 3";
                    }
                    Sql += " ELSE 4 END, DisplayText";
                }
                else
                {
                    // Without search words, string values are simply sorted alphabetically by
                    // DisplayText.
                    Sql += " ORDER BY DisplayText ";
                }
            }
            else
            {
                // Lookup-view values keep the view's configured DisplayOrder.
                Sql += " order by dm.DisplayOrder ";
            }

            var lst = new List<DTO_MetaDataValue>();
            // Null is passed instead of an empty parameter dictionary. Each row is tagged with the
            // requested metaDataId, DisplayText is trimmed and KeyValue is converted to int. The
            // DataType and DisplayOrder columns are read but not copied.
            foreach (DataRow dr in GetDataSetRows(BaseDAL.Query(Sql, orderParams.Count > 0 ? orderParams : null)))
            {
                DTO_MetaDataValue mdv = new DTO_MetaDataValue();
                mdv.MetaDataId = metaDataId;
                mdv.DisplayText = Helper.ConvertToString(GetDataRowFieldValue(dr, "DisplayText")).Trim();
                mdv.KeyValue = Helper.ConvertToInt32(GetDataRowFieldValue(dr, "KeyValue"));
                lst.Add(mdv);
            }
            return lst;
        }

        /// <summary>
        /// Counts the values that GetMetaDataValueList would offer, using the same metadata lookup
        /// and source choice. The filter is applied as one LIKE test on the whole filterValueList
        /// without splitting, so "north south" must appear verbatim. No alias or
        /// AdditionalCondition is used; the alias is always dm.
        /// </summary>
        public static int GetMetaDataValueListCount(int metaDataId, HLMetaDataValueType metaDataValueType, string filterValueList)
        {
            string tablename = null;
            string dataType = null;
            string columnIdentifier = null;
            string SqlControlFilter = null;
            string dimensionTableJoinKey = null;


            string Query = @"select distinct top 1 
                                        LTRIM(RTRIM(mdf.ColumnName)) as columnname, 
                                        LTRIM(RTRIM(isnull(mdf.DimensionTableJoinKey, mt.PrimaryKeyName))) as dimensiontablejoinkey, 
                                        LTRIM(RTRIM(mdf.TableName)) as tablename, 
                                        mdf.SqlFilter as SqlControlFilter,
                                        m.DataType as datatype 
                                        from MetaDataField mdf 
                                        inner join MetaDataPaletteConfiguration m on m.Fieldkey = mdf.Fieldkey 
                                        inner join MetadataTable mt on UPPER(LTRIM(RTRIM(mt.TableName))) = UPPER(LTRIM(RTRIM(mdf.TableName)))
                                        where mdf.DeletedOn is null  AND m.DeletedOn is null and m.FieldKey=@fieldkey";
            var _params = new Dictionary<string, object> { { "fieldkey", metaDataId } };

            var metadataFet = BaseDAL.Query<DTO_MetaDataValueTableName>(Query, _params);
            if (metadataFet.Count() > 0)
            {
                // Unlike the list method, these values are trimmed directly and are not passed
                // through Helper.ConvertToString.
                tablename = metadataFet[0].tablename.Trim();
                dataType = metadataFet[0].datatype.Trim();
                columnIdentifier = metadataFet[0].columnname.Trim();
                SqlControlFilter = Helper.ConvertToString(metadataFet[0].SqlControlFilter).Trim();
                dimensionTableJoinKey = metadataFet[0].dimensiontablejoinkey.Trim();
            }

            // get Total list row counts
            string Sql = string.Empty;
            if (dataType == HLDataType.HLString.ToString() || dataType == HLDataType.HLUniqueIdentifier.ToString()) // get info from our tables
            {
                // count(distinct ...) counts each distinct display text once, even when several
                // keys share it.
                Sql = "select count(  distinct dm." + columnIdentifier + " ) as listcount "
                                    + " from " + tablename + " dm where dm.Available=1 "
                                    + (SqlControlFilter != string.Empty ? "AND " + SqlControlFilter : "");
            }
            else // lookup table - get info trom lookup tables
            {
                columnIdentifier = "DisplayText";
                tablename = "vwMetaDataFilter";
                dimensionTableJoinKey = "Id";
                Sql = " select count (" + " distinct dm." + columnIdentifier + " ) as listcount "
                                    + " from " + tablename + " dm where dm.Available = 1 and dm.DataType = '" + dataType + "' and HideInPalette = 0 ";
            }

            // IsNullOrEmpty lets a whitespace-only filter through, which adds a LIKE test on those
            // spaces.
            if (!string.IsNullOrEmpty(filterValueList))
            {
                Sql += " AND dm." + columnIdentifier + " LIKE '%" + Helper.Replace(filterValueList, Helper.ReplaceType.SQL) + "%' ";
            }

            if (metaDataValueType == HLMetaDataValueType.ValueForFilter)
            {
                if (dataType == HLDataType.HLString.ToString() || dataType == HLDataType.HLUniqueIdentifier.ToString())
                {
                    // The distinct count becomes a scalar subquery, added to the number of palette
                    // rows for this field with ShowUserSettingsFilter = 'Y'. This matches the
                    // extra UNION row in the list method. For example, 42 values plus one flagged
                    // row gives 43.
                    Sql = "select (" + Sql + @") + (
                        SELECT count(*) 
                        FROM MetaDataPaletteConfiguration M
	                        WHERE FieldKey = " + metaDataId.ToString() + " AND ShowUserSettingsFilter = 'Y') as listcount";
                }
            }
            var lst = new List<DTO_MetaDataValue>();
            var dataset = BaseDAL.Query(Sql, null);
            // The query returns a single row, and its listcount column is converted to int.
            var listcount = Helper.ConvertToInt32(GetDataSetFieldValue(dataset, "listcount"));
            return listcount;
        }

        /// <summary>
        /// Fills the ref outputs from the first matching row and returns true. When no row matches,
        /// it returns false and leaves every output unchanged. A non-empty fieldname selects by
        /// FieldName; otherwise fieldkey is used. Both parameters are always bound. The fact
        /// outputs are set only when Get_filterfromFact is true, so otherwise they keep the
        /// caller's values. aliasname is not trimmed.
        /// </summary>
        public static bool GetMetaDataLookUp(int fieldkey, string fieldname, ref string tablename, ref string colname, ref string pkname, ref string sqlrestrictfilter, ref string datatype, ref bool isFilterFromFact, ref string FilterFromFact, ref string FactTableName, ref string FactTableJoinKey, ref string aliasname, ref string sortColumnName)
        {
            // With the left join, a field that has no palette configuration still passes the
            // m.DeletedOn is null test, because the missing columns read as null. Facttablename
            // falls back to TableName, and FactTableJoinKey falls back to PrimaryKeyName.
            var Sql = @" select distinct m.datatype, LTRIM(RTRIM(mdf.tablename)) as tablename, LTRIM(RTRIM(mt.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(mdf.ColumnName)) as ColumnName, LTRIM(RTRIM(mdf.SqlFilter)) as SqlFilter 
                                    , mdf.Get_filterfromFact as Get_filterfromFactBool, LTRIM(RTRIM(mdf.Fact_Filter)) as Fact_Filter, 
                                    LTRIM(RTRIM(isnull(mdf.Facttablename, mdf.TableName))) as Facttablename, LTRIM(RTRIM(isnull(mdf.FactTableJoinKey, mt.PrimaryKeyName))) as FactTableJoinKey,
                                    mdf.aliasname as aliasname,mdf.SortColumnName
                                    from metadatatable mt 
                                    inner join metadatafield mdf on UPPER(LTRIM(RTRIM(mdf.TableName))) = UPPER(LTRIM(RTRIM(mt.TableName)))
                                    left join MetaDataPaletteConfiguration m on m.fieldkey = mdf.Fieldkey " +
                                    (string.IsNullOrEmpty(fieldname) ? " where mdf.DeletedOn is null  AND m.DeletedOn is null and mdf.FieldKey = @fieldkey " : " where mdf.DeletedOn is null  AND m.DeletedOn is null and m.FieldName = @fieldname ");
            var _params = new Dictionary<string, object>() { { "fieldkey", fieldkey }, { "fieldname", fieldname } };

            var result = BaseDAL.Query<DTO_MetaDataLookUp>(Sql, _params);
            if (result.Count > 0)
            {
                datatype = Helper.ConvertToString(result[0].datatype).Trim();
                tablename = Helper.ConvertToString(result[0].tablename).Trim();
                pkname = Helper.ConvertToString(result[0].PrimaryKeyName).Trim();
                colname = Helper.ConvertToString(result[0].ColumnName).Trim();
                sqlrestrictfilter = Helper.ConvertToString(result[0].SqlFilter).Trim();
                isFilterFromFact = result[0].Get_filterfromFact;
                aliasname = Helper.ConvertToString(result[0].aliasname);
                if (isFilterFromFact)
                {
                    FilterFromFact = Helper.ConvertToString(result[0].Fact_Filter).Trim();
                    FactTableName = Helper.ConvertToString(result[0].Facttablename).Trim();
                    FactTableJoinKey = Helper.ConvertToString(result[0].FactTableJoinKey).Trim();
                }
                sortColumnName = Helper.ConvertToString(result[0].SortColumnName).Trim();
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Resolves the single value chosen in adetail._internal_types_filterlookup, where 0 means
        /// nothing is chosen and null is returned.
        /// </summary>
        public static DTO_MetaDataValue GetMetaDataValue(DTO_VisualUnitDetail adetail)
        {
            if (adetail._internal_types_filterlookup == 0)
                return null;

            List<DTO_MetaDataValue> result;

            string sqlCommand = string.Empty;
            string paramName = string.Empty;
            if (adetail.MetaData.DataType == HLDataType.HLString || adetail.MetaData.DataType == HLDataType.HLUniqueIdentifier)
            {
                string tablename = string.Empty;
                string pkname = string.Empty;
                string columnIdentifier = string.Empty;
                string sqlrestrictfilter = string.Empty;
                string dataType = string.Empty;
                bool isFilterFromFact = false;
                string FilterFromFact = string.Empty;
                string FactTableName = string.Empty;
                string FactTableJoinKey = string.Empty;
                string aliasname = string.Empty;
                string sortColumnName = string.Empty;

                // Passing -1 with the field name makes the lookup select by FieldName. Its boolean
                // result is ignored, so on a miss the locals stay empty strings and are placed
                // into the SQL as they are.
                GetMetaDataLookUp(-1, adetail.MetaData.FieldName, ref tablename, ref columnIdentifier, ref pkname, ref sqlrestrictfilter, ref dataType, ref isFilterFromFact, ref FilterFromFact, ref FactTableName, ref FactTableJoinKey, ref aliasname, ref sortColumnName);

                // The SQL literal '''' yields a one-character string containing an apostrophe as
                // SqlFilter. The chosen id is bound as @_id and matched against the table's
                // primary key.
                sqlCommand = "select distinct dname." + columnIdentifier + " as FriendlyName, dname." + pkname + "  as KeyValue, '''' as SqlFilter " +
                            @"from " + tablename + @" dname
                            where dname.Available = 1 " + (sqlrestrictfilter != string.Empty ? "AND " + sqlrestrictfilter : "") + " AND dname." + pkname + " = @_id" + @" order by FriendlyName";

                result = BaseDAL.Query<DTO_MetaDataValue>(sqlCommand, new Dictionary<string, object> { { "_id", adetail._internal_types_filterlookup } });
            }
            else
            {
                // For lookup-view types, the view's SqlFilterCondition is returned as the value's
                // SqlFilter.
                sqlCommand = "select DisplayText as FriendlyName, Id as KeyValue, SqlFilterCondition as SqlFilter from vwMetadataFilter where Id = @_id";
                var Params = new Dictionary<string, object> { { "_id", adetail._internal_types_filterlookup } };

                result = BaseDAL.Query<DTO_MetaDataValue>(sqlCommand, Params);
            }

            DTO_MetaDataValue oDTO_MetaDataValue = null;
            // The loop keeps the last row. If several rows match, the last one wins; with no rows
            // the result is null.
            foreach (DTO_MetaDataValue reader in result)
            {
                oDTO_MetaDataValue = reader;
            }
            return oDTO_MetaDataValue;
        }

        /// <summary>
        /// Lists the aggregate functions defined for one data type, ordered by function name. The
        /// enum name is placed into the SQL as a quoted literal.
        /// </summary>
        public static List<DTO_MetaDataAggregate> GetMetaDataAggregateList(HLDataType hlDataType)
        {
            var Sql = @"SELECT Id,
                            DataType as DataTypeString,
                            AggregateFunction,
                            SQLAggregateFunction,
                            DefaultFunction as DefaultChar,
                            AggregationType

                                FROM vwMetaDataAggregate
                                WHERE DataType = '" + hlDataType.ToString() + "'  ORDER BY AggregateFunction";
            var result = new List<DTO_MetaDataAggregate>();
            result = BaseDAL.Query<DTO_MetaDataAggregate>(Sql, null);
            return result;
        }

        /// <summary>
        /// Finds a single aggregate by data type and function name, both sent as their enum names.
        /// The toString aliases make the view columns land in the DTO's string-form properties. On
        /// no match it returns a new default DTO rather than null.
        /// </summary>
        public static DTO_MetaDataAggregate GetMetaDataAggregate(HLDataType hlDataType, HLAggregateFunction aggregateFunction)
        {
            var Sql = @"SELECT Id,
                            DataType as DataTypeString,
                            AggregateFunction as AggregateFunctiontoString,
                            SQLAggregateFunction as SqlAggregateFunctiontoString,
                            DefaultFunction as DefaultChar,
                             AggregationType as AggregationTypetoString

                                FROM vwMetaDataAggregate
                                WHERE DataType = @hlDataType
                                and AggregateFunction = @aggregateFunction
                                ORDER BY AggregateFunction";
            var Params = new Dictionary<string, object>() { { "hlDataType", hlDataType.ToString() }, { "aggregateFunction", aggregateFunction.ToString() } };
            var result = BaseDAL.Query<DTO_MetaDataAggregate>(Sql, Params);
            DTO_MetaDataAggregate oDTO_MetaDataAggregate = new DTO_MetaDataAggregate();
            if (result.Count > 0)
            {
                return result[0];
            }
            else
                return oDTO_MetaDataAggregate;
        }

        /// <summary>
        /// Copies a master-detail record into DTO_MetaData. A ScaleId that converts to 0 falls back
        /// to FieldKey, so ScaleId 0 with FieldKey 17 gives ScaleId 17. FunctionName is stored as
        /// the having-clause function.
        /// </summary>
        public static DTO_MetaData GetMetaDataFromReader(DTO_VisualUnitDetail_Master result)
        {
            var oDTO_MetaData = new DTO_MetaData();

            oDTO_MetaData.FieldKey = result.FieldKey;
            oDTO_MetaData.CategoryName = result.CategoryName;
            oDTO_MetaData.FieldName = result.FieldName;
            oDTO_MetaData.FieldDesc = result.FieldDesc;
            var scaleId = Helper.ConvertToInt32(result.ScaleId);
            oDTO_MetaData.ScaleId = scaleId != 0 ? scaleId : oDTO_MetaData.FieldKey;
            oDTO_MetaData.RankOrganizer = result.RankOrganizer;
            oDTO_MetaData.DataType = Helper.EnumParse<HLDataType>(result.DataType, true);
            oDTO_MetaData.FunctionName_forhavingclause = Helper.ConvertToString(result.FunctionName).Trim();
            oDTO_MetaData.FunctionNameText = Helper.ConvertToString(result.FunctionNameText).Trim();
            oDTO_MetaData.DisplayInPalette = Helper.ConvertToBool(result.DisplayInPalette);

            return oDTO_MetaData;
        }

        /// <summary>
        /// Builds DTO_MetaData from a data row, including the table, column, alias and fact-table
        /// details used to build later SQL.
        /// </summary>
        public static DTO_MetaData GetMetaDataWithColumnDetailsFromReader(DataRow reader)
        {
            var oDTO_MetaData = new DTO_MetaData();

            oDTO_MetaData.FieldKey = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "FieldKey"));
            oDTO_MetaData.CategoryName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "CategoryName")).Trim();
            oDTO_MetaData.FieldName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FieldName")).Trim();
            oDTO_MetaData.FieldDesc = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FieldDesc")).Trim();
            var scaleId = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "ScaleId"));
            // Same ScaleId rule as GetMetaDataFromReader: a value that converts to 0 is replaced
            // by FieldKey.
            oDTO_MetaData.ScaleId = scaleId != 0 ? scaleId : oDTO_MetaData.FieldKey;
            oDTO_MetaData.RankOrganizer = Helper.ConvertToInt32(Helper.GetDataRowFieldValue(reader, "RankOrganizer"));
            oDTO_MetaData.DataType = Helper.EnumParse<HLDataType>(Helper.GetDataRowFieldValue(reader, "DataType"), true);
            oDTO_MetaData.SqlColumnFunction = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FunctionName")).Trim();
            oDTO_MetaData.FunctionNameText = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FunctionNameText")).Trim();
            oDTO_MetaData.SqlColumnFunctionText = oDTO_MetaData.FunctionNameText;
            oDTO_MetaData.DrillThruType = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "DrillThruType")).Trim();
            oDTO_MetaData.DrillThruDefault = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "DrillThruDefault")).Trim();
            // Count, string and unique-identifier columns get the "distinct" keyword; every other
            // type gets an empty prefix.
            switch (oDTO_MetaData.DataType)
            {
                case HLDataType.HLCount:
                case HLDataType.HLString:
                case HLDataType.HLUniqueIdentifier:
                    oDTO_MetaData.SqlColumnName1_distinct = "distinct";
                    break;

                default:
                    oDTO_MetaData.SqlColumnName1_distinct = "";
                    break;
            }
            oDTO_MetaData.SqlColumnName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "ColumnName")).Trim();
            oDTO_MetaData.SqlTableName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "TableName")).Trim();
            oDTO_MetaData.SqlTableName1_PK = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "PrimaryKeyName")).Trim();
            // Alias names are upper-cased, while table and column names keep their case.
            oDTO_MetaData.SqlAliasName1 = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "AliasName")).Trim().ToUpper();
            oDTO_MetaData.SqlFactTableName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableName")).Trim();
            oDTO_MetaData.SqlFactTableName_PK = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableName_PK")).Trim();
            oDTO_MetaData.SqlFactGroupName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactDrillGroup")).Trim();
            oDTO_MetaData.SqlFactTableJoinKey = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableJoinKey")).Trim();
            oDTO_MetaData.SqlFactTableAliasName = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "FactTableAliasName")).Trim().ToUpper();
            // SqlFieldName joins FactDrillGroup, table name and field key with no separator. For
            // example, "G1", "DimRegion" and 17 give "G1DimRegion17".
            oDTO_MetaData.SqlFieldName = oDTO_MetaData.SqlFactGroupName + oDTO_MetaData.SqlTableName1.ToString().Trim()
                                + oDTO_MetaData.FieldKey.ToString();
            oDTO_MetaData.SqlFilter = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "SqlFilter")).Trim();
            oDTO_MetaData.FactFilter = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "Fact_Filter")).Trim();
            oDTO_MetaData.TableType = Helper.ConvertToString(Helper.GetDataRowFieldValue(reader, "TableType")).Trim();
            oDTO_MetaData.IsFactColNonNullable = Helper.ConvertToBool(Helper.GetDataRowFieldValue(reader, "IsFactColNonNullable"));
            return oDTO_MetaData;
        }
        #endregion Other Methods

        #region MetadataPalette


        /// <summary>
        /// Lists the fields offered by default for a new visual unit; every result needs
        /// AddNewVUDefault = 'Y'. Each extra condition starts with "and", so it extends the
        /// condition ending metaDataSqlWithColNames. 'M' keeps only measurable fields and still
        /// allows HLCount. 'X', 'Y' and 'D' exclude HLCount, and any other character adds neither
        /// condition.
        /// </summary>
        public List<DTO_MetaData> GetAddNewVUMetaData(char fieldType)
        {
            var fieldTypeCondition = fieldType == 'M' ? " and Measurable = 'Y' " : "";
            string dataTypeCondition;
            switch (fieldType)
            {
                case 'X':
                case 'Y':
                case 'D':
                    dataTypeCondition = " and DataType <> 'HLCount' ";
                    break;

                default:
                    dataTypeCondition = "";
                    break;
            }
            var Sql = metaDataSqlWithColNames + fieldTypeCondition + dataTypeCondition + " and AddNewVUDefault = 'Y'";
            var oDTO_MetaData = new DTO_MetaData();
            List<DTO_MetaData> result = new List<DTO_MetaData>();
            result = BaseDAL.Query<DTO_MetaData>(Sql, null);
            return result;
        }

        /// <summary>
        /// Pattern is inserted after LIKE exactly as given, so the caller supplies the quoted
        /// pattern text. With top 1 and ORDER BY DisplayOrder, the list holds at most the id with
        /// the lowest DisplayOrder among the matches, or is empty when nothing matches.
        /// </summary>
        public List<int> GetFilterforDataType(string datatype, string Pattern)
        {
            var result = new List<int>();
            var Sql = " SELECT top 1 dm.Id as _internal_types_filterlookup " +
                        " FROM vwMetaDataFilter dm WHERE dm.Available = 1 AND dm.DataType = @datatype AND dm.DisplayText like " + Pattern + @" and HideInPalette=0 " +
                        " ORDER BY dm.DisplayOrder ";
            var Params = new Dictionary<string, object> { { "datatype", datatype } };
            result = BaseDAL.Query<int>(Sql, Params);
            return result;
        }

        #endregion MetadataPalette
    }
}
