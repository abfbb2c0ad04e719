/*
 * Reads field metadata from MetaDataPaletteConfiguration, MetaDataField, MetadataTable and related
 * lookup tables and returns it as DTO lists or single DTOs. Every query goes through
 * BaseDAL.Query, either mapped to a type or read as a DataSet whose rows are walked with
 * Helper.GetDataSetRows. The palette list methods extend the class-level SQL strings metaDataSql,
 * metaDataPaletteSql and metaDataSqlWithColNames1 with AND clauses and an ORDER BY, so those
 * strings must end inside a WHERE clause. Two methods chain lookups: GetKeySet resolves table, key
 * and column names through GetMetaDataLookUpWithColumnName before querying that table, and
 * GetMetaDataUserAttribute resolves a field's table and join key before querying user-specific
 * values.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Resolves the drill-through column identified by displayOrder and columnName to its
        /// dimension table, then finds the key whose display field matches filtervalue with LIKE.
        /// filtervalue is the pattern itself, so any wildcards must already be in it. Returns an
        /// empty list when filtervalue is null or empty, or when no row matches; otherwise the list
        /// holds the trimmed key of one matching row.
        /// </summary>
        public static List<DTO_FilterValue> GetKeySet(int displayOrder, string columnName, string filtervalue)
        {
            string sql = string.Empty;
            List<DTO_FilterValue> keySetList = new List<DTO_FilterValue>();
            List<DTO_FilterValue> filterValueList = new List<DTO_FilterValue>();
            string tablename = string.Empty, pkname = string.Empty, fieldname = string.Empty;
            string sqlrestrictfilter = string.Empty, datatype = string.Empty, filterFromFact = string.Empty, factTableName = string.Empty, factTablejoinKey = string.Empty;
            bool isFilterFromFact = false;
            // fieldkey 0 and a null fieldname are passed; the lookup works from displayOrder and
            // columnName. When no metadata row matches, the ref strings keep their empty initial
            // values.
            GetMetaDataLookUpWithColumnName(0, null, ref tablename, ref fieldname, ref pkname, ref sqlrestrictfilter, ref datatype, ref isFilterFromFact, ref filterFromFact, ref factTableName, ref factTablejoinKey, displayOrder, columnName);

            if (!string.IsNullOrEmpty(filtervalue))
            {
                // Table, display-field and key-column names come from metadata and are
                // concatenated into the statement; only the search value is bound, as @Tag.
                // Example: tablename Region, fieldname RegionName and pkname RegionKey give
                // "SELECT distinct RegionName as DisplayText, RegionKey as _keyvalue FROM Region
                // dm WHERE RegionName like (@Tag)".
                sql = "SELECT distinct " + fieldname + " as DisplayText, " + pkname + " as _keyvalue FROM " + tablename + " dm  WHERE " + fieldname + " like (@Tag) ";

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // The loop stops after the first row it reads, so at most one key is returned even
                // when several rows match. With no ORDER BY, the database decides which matching
                // row comes first.
                foreach (DataRow dr in Helper.GetDataSetRows(BaseDAL.Query(sql, new Dictionary<string, object>() { { "Tag", filtervalue } })))
                {
                    DTO_FilterValue filterValue = new DTO_FilterValue();
                    // Only _keyvalue is read into the DTO; the DisplayText column is selected but
                    // not copied.
                    filterValue.KeyValue = Helper.ConvertToString(Helper.GetDataRowFieldValue(dr, "_keyvalue")).Trim();
                    keySetList.Add(filterValue);
                    displayOrder++;
                    break;
                }
                stopWatch.Stop();
            }
            return keySetList;
        }
        /// <summary>
        /// Finds the metadata field linked to a drill-through set column and copies its table, key,
        /// column, filter and data-type settings into the ref arguments. Returns true when a row
        /// was found; on false, every ref argument keeps the value the caller passed in.
        /// </summary>
        private static bool GetMetaDataLookUpWithColumnName(int fieldkey, string fieldname, ref string tablename, ref string colname,
                                                     ref string pkname,
                                                     ref string sqlrestrictfilter,
                                                     ref string datatype,
                                                     ref bool isFilterFromFact, ref string FilterFromFact, ref string FactTableName, ref string FactTableJoinKey,
                                                     int displayOrder, string columnName)
        {
            // The subquery maps a (DisplayOrder, FieldName) pair in MetaDataDrillThruSetColumn to
            // a MetadataId and is compared with =. It must therefore yield at most one distinct
            // id: more than one makes SQL Server raise an error, and none yields no rows.
            // MetadataTable is inner-joined twice on trimmed ids, once for the field's own table
            // (mt_t) and once for its fact table (mt_f), so a field lacking either table is not
            // found. Because the palette configuration is a LEFT JOIN, a field with no palette row
            // still passes the m.DeletedOn test and comes back with a null datatype.
            string sql = @"SELECT DISTINCT
                              LTRIM(RTRIM(m.datatype)) as datatype,
                              LTRIM(RTRIM(mt_t.TableName)) as tablename,
                              LTRIM(RTRIM(mt_t.PrimaryKeyName)) as PrimaryKeyName,
                              LTRIM(RTRIM(mdf.ColumnName)) as ColumnName,
                              LTRIM(RTRIM(mdf.SqlFilter)) as SqlFilter,
                              mdf.Get_filterfromFact as Get_filterfromFact,
                              LTRIM(RTRIM(mdf.Fact_Filter)) as Fact_Filter,
                              LTRIM(RTRIM(mt_f.TableName)) as Facttablename,
                              LTRIM(RTRIM(mdf.FactTableJoinKey)) as FactTableJoinKey
                       FROM metadatafield mdf
                            INNER JOIN MetadataTable mt_t ON LTRIM(RTRIM(mdf.fk_TableName)) = LTRIM(RTRIM(mt_t.Id))
                            INNER JOIN MetadataTable mt_f ON LTRIM(RTRIM(mdf.fk_FactTable)) = LTRIM(RTRIM(mt_f.Id))
                            LEFT JOIN MetaDataPaletteConfiguration m ON m.fieldkey = mdf.Fieldkey
                       WHERE 
                            mdf.DeletedOn is null  AND m.DeletedOn is null AND
                            mdf.FieldKey = (select distinct MetadataId from
                       MetaDataDrillThruSetColumn where
                       DisplayOrder = @displayorder and 
                       FieldName = @columnName)";
            // The keys omit the @ prefix and name the @displayorder and @columnName placeholders.
            var sqlfilters = new Dictionary<string, object>
              {
                  { "displayorder", displayOrder },
                   { "columnName", columnName},
                  
              };
            List<DTO_MetaDataLookUp> ftes = BaseDAL.Query<DTO_MetaDataLookUp>(sql, sqlfilters);
            // When several rows come back, only the first is used; DISTINCT without ORDER BY
            // leaves the database to decide which row that is.
            if (ftes.Count > 0)
            {
                datatype = ftes[0].datatype;
                tablename = ftes[0].tablename;
                pkname = ftes[0].PrimaryKeyName;
                colname = ftes[0].ColumnName;
                sqlrestrictfilter = ftes[0].SqlFilter;
                isFilterFromFact = ftes[0].Get_filterfromFact;
                // The fact filter, fact table and join key are written only when
                // Get_filterfromFact is set; otherwise those three ref arguments keep the caller's
                // values.
                if (isFilterFromFact)
                {
                    FilterFromFact = ftes[0].Fact_Filter;
                    FactTableName = ftes[0].Facttablename;
                    FactTableJoinKey = ftes[0].FactTableJoinKey;
                }
            }
            else
                return false;
            return true;
        }
        /// <summary>
        /// Returns palette fields flagged Measurable = 'Y', in category and then field display
        /// order. allavailable swaps the palette base query for metaDataSql.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataMeasureList(DTO_User userContext, bool allavailable = false)
        {
            // The appended text begins with "and" and adds its own ORDER BY, so both base strings
            // must end inside a WHERE clause and carry no ORDER BY.
            string sql = (allavailable ? metaDataSql : metaDataPaletteSql) + " and Measurable = 'Y' ORDER BY CategoryDisplayOrder, FieldDisplayOrder ";
            var dto_metadataList = GetMetaDataList(sql);
            return dto_metadataList;
        }
        public static List<DTO_MetaData> GetMetaDataDimensionList(DTO_User userContext, bool allavailable = false)
        {
            // Excludes fields whose DataType is 'HLCount'. Because SQL's <> is not true for NULL,
            // fields with a null DataType are excluded as well.
            string sql = (allavailable ? metaDataSql : metaDataPaletteSql) + " and (DataType <> 'HLCount') ORDER BY CategoryDisplayOrder, FieldDisplayOrder";

            var dto_metadataList = GetMetaDataList(sql);
            return dto_metadataList;
        }

        public static List<DTO_MetaData> GetMetaDataFilterableList(DTO_User userContext, bool allavailable = false)
        {
            // Uses the same base query and ordering as the measure list, filtered to Filterable =
            // 'Y'.
            string sql = (allavailable ? metaDataSql : metaDataPaletteSql) + " AND Filterable = 'Y' ORDER BY CategoryDisplayOrder, FieldDisplayOrder";
            var dto_metadataList = GetMetaDataList(sql);
            return dto_metadataList;
        }

        /// <summary>
        /// Returns the number of palette rows with this field key rather than a bool: 0 when the
        /// key is absent, and more than 1 when it is duplicated. DeletedOn is not tested, so
        /// deleted rows are counted too.
        /// </summary>
        public static int CheckIfFieldKeyExistsInMetadata(int fieldKey)
        {
            string sql = @"Select count( FieldKey ) from MetaDataPaletteConfiguration
                            where FieldKey = @fieldKey";
            var sqlFilters = new Dictionary<string, object> { { "fieldKey", fieldKey } };
            // COUNT always returns exactly one row, so FirstOrDefault yields that count.
            return BaseDAL.Query<int>(sql, sqlFilters).FirstOrDefault();
        }
        /// <summary>
        /// Returns the field key for a category and field name pair, or 0 when no row matches.
        /// Deleted rows are not excluded. When several rows match, the one returned is whichever
        /// the database yields first.
        /// </summary>
        public static int GetFieldKeyOfMetaDataPaletteColumn(string categoryName, string fieldName)
        {
            string sql = @"select FieldKey FROM dbo.MetaDataPaletteConfiguration where CategoryName = @categoryName AND FieldName = @fieldName";
            var parameters = new Dictionary<string, object> { { "categoryName", categoryName }, { "fieldName", fieldName } };
            return BaseDAL.Query<int>(sql, parameters).FirstOrDefault();
        }
        /// <summary>
        /// Builds a DTO_MeasureSet from measuresetid alone; no query runs here.
        /// </summary>
        public static DTO_MeasureSet GetMeasureSet(int measuresetid, int metadataid)
        {
            DTO_MeasureSet dtoMeasureSet = new DTO_MeasureSet(measuresetid);

            return dtoMeasureSet;
        }


        /// <summary>
        /// Lists measure sets with Available = 1, sorted by name. MeasureSetKey is aliased to Id so
        /// that the key fills the DTO's Id.
        /// </summary>
        public static List<DTO_MeasureSet> GetMeasureSets(DTO_User userContext)
        {
            string sql = "select MeasureSetKey AS Id, Name, Description, Guid, CreatedOn from MetaDataMeasureSet where Available = 1 order by Name ";
            var measuresetlist = BaseDAL.Query<DTO_MeasureSet>(sql);
            return measuresetlist;
        }
        /// <summary>
        /// Returns fields shown in user settings: available, not deleted and flagged
        /// ShowInUserSettings = 'Y', in category and then field display order.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataUserAttributesList()
        {
            string sql = @"SELECT     
                                        FieldKey,
                                         LTRIM(RTRIM(CategoryName)) as CategoryName, 
                                         LTRIM(RTRIM(FieldName)) as FieldName, 
                                         LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                         LTRIM(RTRIM(DataType)) as DataTypeString,
                                       
                                         LTRIM(RTRIM(FunctionName)) as FunctionName,
                                         LTRIM(RTRIM(FunctionNameText)) as FunctionNameTextString,
                                        ScaleId as ScaleIdSmallInt,
                                        RankOrganizer,
                                        DisplayInPalette as  DisplayInPaletteString
                                    FROM MetaDataPaletteConfiguration m 
                                    WHERE m.Available = 1 AND m.DeletedOn is null  AND ShowInUserSettings = 'Y' ORDER BY CategoryDisplayOrder, FieldDisplayOrder";

            var metaDataList = GetMetaDataList(sql);

            return metaDataList;
        }

        /// <summary>
        /// Returns one user's values of a metadata field's column, taken from its dimension table
        /// for rows whose join key is among userAttribute.KeyValues; each row is tagged with
        /// metadataId. The method first resolves the field's table, alias, column, join key and
        /// extra SQL filter from metadata, then builds a parameterized query from them. The list is
        /// empty when userAttribute is null, when it has no key values, or when nothing matches.
        /// </summary>
        public static List<DTO_MetaDataUserAttribute> GetMetaDataUserAttribute(int metadataId, int userId, DTO_UserAttribute userAttribute)
        {
            string tablename = null; string aliasname = null; string datatype = null; string columnname = null;
            string sqlfilter = null; string dimensiontablejoinkey = null;


            // build a query with col names
            var sqlfilters = new Dictionary<string, object>
              {
                 {"fieldkey",metadataId}
              };
            List<DTO_MetaDataField> ftesfields = new List<DTO_MetaDataField>();
            // MetaDataTable is joined on the trimmed, upper-cased table name. The join key falls
            // back to that table's primary key when the field has no DimensionTableJoinKey. TOP 1
            // returns at most one row.
            ftesfields = BaseDAL.Query<DTO_MetaDataField>(@"select distinct top 1 
                                        LTRIM(RTRIM(mdf.ColumnName)) as columnname, 
                                        LTRIM(RTRIM(isnull(mdf.DimensionTableJoinKey, mt.PrimaryKeyName))) as dimensiontablejoinkey, 
                                        LTRIM(RTRIM(mdf.TableName)) as tablename, 
                                        LTRIM(RTRIM(mdf.AliasName)) as AliasName, 
                                        LTRIM(RTRIM(mdf.SqlFilter)) as SqlFilter,
                                        LTRIM(RTRIM(m.DataType)) as DataTypeString
                                        from MetaDataField mdf 
                                        inner join MetaDataPaletteConfiguration m on m.Fieldkey = mdf.Fieldkey 
                                        inner join MetadataTable mt on UPPER(LTRIM(RTRIM(mt.TableName))) = UPPER(LTRIM(RTRIM(mdf.TableName)))
                                        where mdf.DeletedOn is null  AND m.DeletedOn is null AND m.FieldKey=@fieldkey", sqlfilters);

            // Because of TOP 1 this loop runs at most once; when no field matches, all the names
            // stay null.
            foreach (DTO_MetaDataField row in ftesfields)
            {
                tablename = row.TableName;
                aliasname = row.AliasName;
                datatype = Helper.ConvertToString(row.DataType);
                columnname = row.ColumnName;
                sqlfilter = row.SqlFilter;
                dimensiontablejoinkey = row.DimensionTableJoinKey;
            }
            List<DTO_MetaDataUserAttribute> metadataUserAttributeList = new List<DTO_MetaDataUserAttribute>();
            DTO_UserAttribute userAttributeSearch = userAttribute;
            // The query needs a non-null userAttribute with at least one key value; otherwise it
            // is skipped, and an empty IN list is never built.
            if (userAttributeSearch != null && userAttributeSearch.KeyValues.Count > 0)
            {
                // Builds one placeholder per key value. Three values give @Tag0, @Tag1 and @Tag2,
                // which are then bound to KeyValues[0], [1] and [2] in the same order.
                string[] paramTerms = userAttributeSearch.KeyValues.Select((s, i) => "@Tag" + i).ToArray();

                // The dimension table takes its metadata alias, or "dm" when none is set, and the
                // same alias prefixes the column and the join key. Example: table Region, no
                // alias, column RegionName, join key RegionKey and two key values give "select
                // U.Id as UserId, CONVERT(varchar(max),dm.RegionName) as FilterValue from Users U
                // inner join Region dm on U.Id = @userId AND dm.RegionKey IN (@Tag0,@Tag1 )". A
                // non-empty SqlFilter is appended verbatim after AND. CONVERT returns the value as
                // text whatever the column's type.
                string sql = @"select U.Id as UserId, CONVERT(varchar(max),"

                + (Helper.IsNullOrEmpty(aliasname) ? "dm" : aliasname) + "." + columnname + ") as FilterValue from Users U " +
                "inner join " + tablename + " " + (Helper.IsNullOrEmpty(aliasname) ? "dm" : aliasname) + "  on U.Id = @userId AND "
                + (Helper.IsNullOrEmpty(aliasname) ? "dm" : aliasname) + "." + dimensiontablejoinkey
                + " IN (" + string.Join(",", paramTerms) + " ) "
                + (!Helper.IsNullOrEmpty(sqlfilter) ? " AND " + sqlfilter : "");

                // The parameter names match the placeholders without the @ prefix: userId, then
                // Tag0 onward.
                var sqlfilters1 = new Dictionary<string, object>();
                sqlfilters1["userId"] = userId;
                for (int i = 0; i < paramTerms.Length; i++)
                {
                    sqlfilters1[$"Tag{i}"] = userAttributeSearch.KeyValues[i];
                }

                List<DTO_MetaDataUserAttribute> metadataList = new List<DTO_MetaDataUserAttribute>();
                // Each dimension row matching a key value yields one result row carrying the
                // user's id; a userId absent from Users yields no rows.
                metadataList = BaseDAL.Query<DTO_MetaDataUserAttribute>(sql, sqlfilters1);

                if (metadataList.Count() > 0)
                {
                    foreach (DTO_MetaDataUserAttribute row in metadataList)
                    {
                        // The query does not select the metadata id, so it is set on each returned
                        // row here.
                        row.MetaDataId = metadataId;

                        metadataUserAttributeList.Add(row);
                    }
                }
            }
            return metadataUserAttributeList;
        }


        /// <summary>
        /// Runs a complete SQL string without parameters and maps the rows to DTO_MetaData. The
        /// measure, dimension, filterable and user-settings lists all go through this method.
        /// </summary>
        private static List<DTO_MetaData> GetMetaDataList(string sql)
        {
            var metaDataList = BaseDAL.Query<DTO_MetaData>(sql);
       
            return metaDataList;
        }
        /// <summary>
        /// Returns non-deleted palette rows, narrowed by one equality test per entry in sqlFilters.
        /// A null dictionary returns every non-deleted row, in no set order.
        /// </summary>
        public static List<DTO_MetaData> GetAllMetaDataValues(Dictionary<string, object> sqlFilters)
        {
            string sql = @"SELECT M.[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,[Available] As Available
                                  ,[Filterable] as FilterableString
                                  ,[Measurable] as MeasurableString
                                  ,LTRIM(RTRIM([FunctionNameText])) as FunctionNameText
                                  ,[CategoryDisplayOrder]
                                  ,[FieldDisplayOrder]
                                  ,[ShowInUserSettings] as ShowInUserSettingsString
                                  ,[ShowUserSettingsFilter] as ShowUserSettingsFilterString
                                  ,[AddNewVUDefault] as AddNewVUDefaultString
                                  ,[ScaleId] As ScaleIdSmallInt
                                  ,[RankOrganizer]
                                  ,[IsPii]
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[_internalkey]
                                  ,[DisplayRows]
                                  ,[Cardinality]
                                  ,M.[DeletedOn]						  
                              FROM MetaDataPaletteConfiguration M                           
                              Where M.DeletedOn is null";


            Dictionary<string, object> sqlFilterParams = new Dictionary<string, object>();
            if (sqlFilters != null)
            {
                foreach (KeyValuePair<string, object> sqlFilter in sqlFilters)
                {
                    // Each key serves as both the column name and the parameter name, so keys must
                    // be MetaDataPaletteConfiguration column names; only the values are bound.
                    // Example: {"Filterable": "Y", "Available": 1} appends " AND M.Filterable =
                    // @Filterable AND M.Available = @Available".
                    sql += " AND M." + sqlFilter.Key + " = @" + sqlFilter.Key;
                    sqlFilterParams.Add(sqlFilter.Key, sqlFilter.Value);
                }
            }

            var metaDataList = BaseDAL.Query<DTO_MetaData>(sql, sqlFilterParams);
            return metaDataList;
        }

        /// <summary>
        /// Loads one available, non-deleted field by key, together with its table, fact table, fact
        /// group and drill-through settings. When no row matches, it returns a new, empty
        /// DTO_MetaData rather than null.
        /// </summary>
        public static DTO_MetaData GetMetaData(int Id)
        {
            // The fact table, fact group and drill-through type are LEFT JOINs, so a field without
            // them still loads, with those columns null. ISNULL fallbacks fill in missing values:
            // a missing fact-table name becomes the field's own table name, a missing fact key or
            // alias becomes the table's key or alias, and missing join keys become the table's
            // primary key. Id is an int appended as text rather than bound.
            string sql = @"SELECT DISTINCT
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataTypeString,
                                        --M.FieldType,
                                        M.ScaleId as ScaleIdSmallInt ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameTextString,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as SqlTableName1,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as SqlTableName1_pk, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
                                       LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                    LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
                                        LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                    LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
                                        LTRIM(RTRIM(MDFG.FactGroupName)) as FactDrillGroup,
                                        LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,

                                        MF.Get_FilterfromFact as Get_FilterfromFact,
                                        LTRIM(RTRIM(MF.Fact_Filter)) as Fact_Filter,

                                        --MF.SqlFieldName, 
                                        MF.DrillThruDefault,
                                        MDTT.DrillThruType as DrillThruType,
                                        LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey,
                                    	MF.IsFactColNonNullable
                                        FROM MetaDataPaletteConfiguration M	 
                                    inner join MetaDataField MF  on MF.FieldKey = M.FieldKey
                                    inner join MetaDataTable MT on UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
                                    left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                                    left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                                    -- left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null  AND M.FieldKey = " + Id;

            DTO_MetaData dto_Metadata = null;

            // When the joins produce several distinct rows for the key, only the first is kept.
            dto_Metadata = BaseDAL.Query<DTO_MetaData>(sql).FirstOrDefault();
            if (dto_Metadata == null)
            {
                dto_Metadata = new DTO_MetaData();
            }
            return dto_Metadata;
        }

        /// <summary>
        /// Returns the category's non-deleted fields with the same columns as GetMetaData.
        /// skipAvailable true keeps only rows with Available = 1. False also brings in rows with
        /// Available = 0, so every non-deleted field in the category is returned except those with
        /// a null Available.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataByCategoryName(string categoryName, bool skipAvailable)
        {
            string sql = @"SELECT DISTINCT
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataTypeString,
                                        --M.FieldType,
                                        M.ScaleId as ScaleIdSmallInt ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameTextString,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as SqlTableName1,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as SqlTableName1_pk, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
                                       LTRIM(RTRIM(isnull(MTF.TableName, MF.TableName))) as FactTableName,
	                                    LTRIM(RTRIM(isnull(MTF.PrimaryKeyName, MT.PrimaryKeyName))) as FactTableName_PK,
                                        LTRIM(RTRIM(isnull(MTF.AliasName, MT.AliasName))) as FactTableAliasName,
	                                    LTRIM(RTRIM(isnull(MF.FactTableJoinKey, MT.PrimaryKeyName))) as FactTableJoinKey,
                                        LTRIM(RTRIM(MDFG.FactGroupName)) as FactDrillGroup,
                                        LTRIM(RTRIM(MF.SqlFilter)) as SqlFilter,

                                        MF.Get_FilterfromFact as Get_FilterfromFact,
                                        LTRIM(RTRIM(MF.Fact_Filter)) as Fact_Filter,

                                        --MF.SqlFieldName, 
                                        MF.DrillThruDefault,
                                        MDTT.DrillThruType as DrillThruType,
                                        LTRIM(RTRIM(isnull(MF.DimensionTableJoinKey, MT.PrimaryKeyName))) as DimensionTableJoinKey,
                                    	MF.IsFactColNonNullable
                                        FROM MetaDataPaletteConfiguration M	 
                                    inner join MetaDataField MF  on MF.FieldKey = M.FieldKey
                                    inner join MetaDataTable MT on UPPER(LTRIM(RTRIM(MT.TableName))) = UPPER(LTRIM(RTRIM(MF.TableName)))
                                    left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                                    left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                                    -- left join MetaDataTable MTF on UPPER(LTRIM(RTRIM(MTF.TableName))) = UPPER(LTRIM(RTRIM(MF.FactTableName)))
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null  AND M.CategoryName = @categoryName";
            // AND binds tighter than OR, so the WHERE reads (available-row conditions) OR
            // (unavailable-row conditions). The appended branch repeats the deletion and category
            // tests because the first branch's tests do not apply to it.
            if (!skipAvailable)
                sql += " or (M.Available=0 AND M.DeletedOn is null AND MF.DeletedOn is null AND M.CategoryName = @categoryName)";

            // A null category name is bound as an empty string rather than as NULL.
            var parameters = new Dictionary<string, object> { { "categoryName", categoryName ?? string.Empty } };

            List<DTO_MetaData> dto_MetadataList = null;

            dto_MetadataList = BaseDAL.Query<DTO_MetaData>(sql, parameters).ToList();
            if (dto_MetadataList == null)
            {
                dto_MetadataList = new List<DTO_MetaData>();
            }
            return dto_MetadataList;
        }
        /// <summary>
        /// Lists fields with column details from the metaDataSqlWithColNames1 base, read as a
        /// DataSet and converted row by row by GetMetaDataWithColumnDetailsFromReader. An Id of 0
        /// or less, including the default -1, returns every field; a positive Id restricts the
        /// result to that field key.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataWithColumnDetails(int Id = -1, bool isDrillThrough = false)
        {
            // The appended clauses start with AND and use the M and MF aliases, so the base string
            // must define those aliases and end inside a WHERE clause. isDrillThrough keeps only
            // fields whose DrillThruDefault is null, 'Y' or 'N'.
            string strFilter = metaDataSqlWithColNames1
                                  + (Id > 0 ? " AND M.FieldKey = " + Id : "")
                                  +( isDrillThrough ? " AND (MF.DrillThruDefault IS NULL OR MF.DrillThruDefault IN ('Y','N'))" :"");

            List<DTO_MetaData> dtoMetaDataList = new List<DTO_MetaData>();
            DTO_MetaData dtoMetaData = new DTO_MetaData();
            foreach (DataRow row in Helper.GetDataSetRows(BaseDAL.Query(strFilter)))
            {
                dtoMetaData = GetMetaDataWithColumnDetailsFromReader(row);
                dtoMetaDataList.Add(dtoMetaData);
            }
            return dtoMetaDataList;
        }
    }

}
