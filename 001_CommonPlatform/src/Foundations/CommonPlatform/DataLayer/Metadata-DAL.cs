/*
 * Reads and writes the metadata tables that describe report fields: the fields themselves, palette
 * entries, fact groups, drill-through types, categories, filters and table relations. Each method
 * builds a SQL string and a parameter dictionary and passes them to the inherited Query, Execute
 * or ExecuteAndReturnIdentity helpers. Most of the lookups leave out soft-deleted rows (DeletedOn
 * set) or unavailable rows (Available = 0). The create methods write the new identity back into
 * the DTO they were given and return that same object. Several queries are built by appending AND
 * clauses to shared base SELECT strings that already end in a WHERE clause.
 */
using ValtaTo.Utilities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;
using ValtaTo.DataTransferObjects;
using System.Reflection.PortableExecutable;


namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
        private static Dictionary<int, List<DTO_MetaData>> MetadataClosureMap = new Dictionary<int, List<DTO_MetaData>>();
        /// <summary>
        /// Flags every MetaDataField row whose stored fact table name and fact join key both match
        /// the arguments. More than one field can share a fact column, so several rows may change.
        /// </summary>
        public static void UpdateFactColNonNullable(string tableName, string columnName)
        {
            string sql = @"Update MetaDataField set IsFactColNonNullable=1 where FactTableName=@tableName and
	  FactTableJoinKey=@columnName";

            Dictionary<string,object> sqlParameters = new Dictionary<string,object>();
            sqlParameters.Add("tableName", tableName);
            sqlParameters.Add("columnName", columnName);

            int nRows = Execute(sql, sqlParameters);
        }

        public static List<DTO_MetaDataField> GetMetaDataFields()
        {
            // AliasName uses the field's own alias and falls back to the fact table's alias, with
            // spaces trimmed. IsPromotedToPalette is 1 when a palette row joins on FieldKey.
            // Because MDP.DeletedOn IS NULL sits in the WHERE clause and not in the join, a field
            // whose only palette row is soft-deleted drops out of the result instead of coming
            // back with 0. A field with no palette row at all is kept, because the unmatched MDP
            // columns are null.
            string sql = @"SELECT [_idkey] as FieldId
                            ,MDF.[FieldKey] 
							,[ColumnName] 
	                        ,MDF.[TableName]
                            ,LTRIM(RTRIM(isnull(MDF.AliasName,MTF.AliasName))) as AliasName
							,[SqlFilter] 
							,MTF.TableName as FactTableName
                            ,[FactTableJoinKey] 
							,MDFG.[FactGroupName] 
                            ,MDTT.[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                            ,[Get_filterfromFact] as GetFilterfromFact
							,[Fact_Filter] as FactFilter
                            ,[fk_DrillThruTypeId]
                            ,[fk_FactGroupId]
                            ,[fk_FactTable]
							 ,CASE  
								WHEN (MDP.FieldKey IS NULL) THEN 0 ELSE 1  
							 END AS IsPromotedToPalette
							 FROM [MetaDataField] MDF
							  LEFT JOIN MetaDataPaletteConfiguration MDP
							  ON MDF.FieldKey = MDP.FieldKey
                              left join MetaDataTable MTF on  MTF.Id = MDF.fk_factTable
                              left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                              left join MetaDataDrillThruType MDTT on MDTT._key = MDF.fk_drillthruTypeid
                               WHERE MDF.DeletedOn IS NULL AND MDP.DeletedOn IS NULL";

            List<DTO_MetaDataField> metaDataFields = Query<DTO_MetaDataField>(sql);
            return metaDataFields;
        }

        public static bool DeleteMetaDataField(int fieldKey)
        {
            // This is a soft delete. The row stays in place, and the DeletedOn filters used by the
            // other queries hide it. Every row sharing the key is stamped, and calling it again
            // overwrites the timestamp.
            string sql = @"UPDATE MetaDataField 
                            set DeletedOn = GETDATE()
                                WHERE fieldKey = @fieldKey";
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
            {
                { "fieldKey", fieldKey },
            };

            var nRows = Execute(sql, sqlParameters); // Execute the SQL
            // Returns true when at least one row matched, including rows that were already
            // deleted.
            return nRows > 0;
        }

        /// <summary>
        /// Counts active palette rows that already use this name. When fieldKey is positive, that
        /// field's own row is left out so an existing field can keep its name on edit. For example,
        /// if "Region" belongs to key 12, ("Region", 12) gives 0 while ("Region", 0) gives 1.
        /// </summary>
        public static int CheckIfFieldNameExistsInMetadata(string fieldName, int fieldKey)
        {
            string sql = @"Select count(FieldName) from MetaDataPaletteConfiguration
                            where FieldName = @fieldName  and DeletedOn is NULL ";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
            {
                { "fieldName", fieldName },
            };
            if (fieldKey > 0)
            {
                sql += " and FieldKey!=@fieldKey ";
                sqlParameters.Add("fieldKey", fieldKey);
            }

            // COUNT always returns one row; FirstOrDefault would give 0 only if no row came back.
            var count = Query<int>(sql, sqlParameters).FirstOrDefault(); // Execute the SQL
            return count;
        }
        /// <summary>
        /// Only rows with Available = 1 are returned, so a group created with Available false does
        /// not show up here.
        /// </summary>
        public static List<DTO_MetaDataFactGroup> GetMetaDataFactGroups()
        {
            string sql = @"SELECT [_key]
                                ,[FactGroupName]
                                ,[Available]
                                FROM [MetaDataFactGroup]
                                WHERE Available = 1";

            List<DTO_MetaDataFactGroup> metaDataFactGroup = Query<DTO_MetaDataFactGroup>(sql);
            return metaDataFactGroup;
        }

        public static List<DTO_MetaDataDrillThruType> GetMetaDataDrillThruTypes()
        {
            string sql = @"SELECT [_key]
                            ,[DrillThruType]
                            ,[Available]
                           FROM [MetaDataDrillThruType]
                            WHERE Available = 1";

            List<DTO_MetaDataDrillThruType> metaDataDrillThruType = Query<DTO_MetaDataDrillThruType>(sql);
            return metaDataDrillThruType;
        }

        public static List<DTO_MetaDataCategory> GetMetaDataCategories()
        {

            string sql = @"SELECT [_key]
                            ,[Category]
                            ,[Available]
                           FROM [MetaDataCategory]
                            WHERE Available = 1";

            List<DTO_MetaDataCategory> metaDataCategory = Query<DTO_MetaDataCategory>(sql);
            return metaDataCategory;
        }

        /// <summary>
        /// Counts active drill-through set columns whose MetaDataId points at this field key. A
        /// non-zero result means drill-through sets still reference the field.
        /// </summary>
        public static int CheckIfFieldKeyInUse(int fieldKey)
        {
            string sql = @"SELECT COUNT(Id) FROM MetaDataDrillThruSetColumn
                                    WHERE [MetaDataId] = @fieldKey AND DeletedOn IS NULL";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "fieldKey", fieldKey},
                };

            var count = Query<int>(sql, sqlParameters).FirstOrDefault();
            return count;
        }

        /// <summary>
        /// Returns the raw count of active rows carrying this key, not a yes/no answer. The caller
        /// decides what counts as "more than one".
        /// </summary>
        public static int CheckIfMoreThanOneFieldKeyExists(int fieldKey)
        {
            string sql = @"SELECT COUNT(FieldKey) FROM MetaDataField
                            WHERE FieldKey = @fieldKey AND DeletedOn IS NULL";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "fieldKey", fieldKey},
                };

            var count = Query<int>(sql, sqlParameters).FirstOrDefault();
            return count;
        }

        public static List<DTO_MetaDataMapDefaultFilter> GetDefaultFilterForFieldKey(int fieldKey)
        {
            // The base query ends in "WHERE Available = 1", so the appended AND narrows it to the
            // defaults defined for this measure field.
            string sql = sqlGetMetaDataDefaultFilters
            + @" AND  MeasureMetaDataId = @fieldKey";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
            {
                { "fieldKey", fieldKey },
            };
            List <DTO_MetaDataMapDefaultFilter> metadataDefaultFilters = Query<DTO_MetaDataMapDefaultFilter>(sql, sqlParameters);
            return metadataDefaultFilters;
        }

        public static List<DTO_MetaDataFilter> GetMetaDataFilter(int filterId)
        {
            // Adds an Id match to the available-filters view query. The result is a list that
            // holds at most the rows sharing that Id.
            string sql = sqlGetMetaDataFilters + " AND  Id = @filterId";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
            {
                { "filterId", filterId },
            };
            List<DTO_MetaDataFilter> metaDataFilter = Query<DTO_MetaDataFilter>(sql, sqlParameters);
            return metaDataFilter;
        }

        /// <summary>
        /// Inserts the category, stores the new identity in category._key, and returns the same
        /// instance. Errors are logged through ErrorHandler and then thrown again, so callers still
        /// see the failure.
        /// </summary>
        public static DTO_MetaDataCategory CreateMetadataCategory(DTO_MetaDataCategory category)
        {
            try
            {
                string sql = @"INSERT INTO [dbo].[MetaDataCategory]
                                               ([Category]
                                               ,[Available])
                                                 VALUES
                                               (@category, @available)";

                Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "category", category.Category },
                    { "available", category.Available},
                };


                int id = ExecuteAndReturnIdentity(sql, sqlParameters);
                category._key = id;
                return category;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateMetadataCategory", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Same insert-then-assign-identity pattern as CreateMetadataCategory, using the
        /// drill-through type table.
        /// </summary>
        public static DTO_MetaDataDrillThruType CreateMetadataDrillThruType(DTO_MetaDataDrillThruType drillthrutype)
        {
            try
            {
                string sql = @"INSERT INTO [MetaDataDrillThruType]
                                               ([DrillThruType]
                                               ,[Available])
                                                 VALUES
                                               (@drillThruType, @available)";

                Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "drillThruType", drillthrutype.DrillThruType },
                    { "available", drillthrutype.Available},
                };

                int id = ExecuteAndReturnIdentity(sql, sqlParameters);
                drillthrutype._key = id;
                return drillthrutype;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateMetadataDrillThruType", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Same insert-then-assign-identity pattern, using the fact group table.
        /// </summary>
        public static DTO_MetaDataFactGroup CreateMetadataFactGroup(DTO_MetaDataFactGroup factgroup)
        {
            try
            {
                string sql = @"INSERT INTO [MetaDataFactGroup]
                                               ([FactGroupName]
                                               ,[Available])
                                                 VALUES
                                               (@factGroupName, @available)";

                Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "factGroupName", factgroup.FactGroupName },
                    { "available", factgroup.Available},
                };

                int id = ExecuteAndReturnIdentity(sql, sqlParameters);
                factgroup._key = id;
                return factgroup;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateMetadataFactGroup", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Reads the primary key column from INFORMATION_SCHEMA. It returns null when the table has
        /// no primary key. For a composite key it returns only the first row, and the query sets no
        /// order.
        /// </summary>
        public static string GetPrimaryKeyColumnForTable(string tableName)
        {
            try
            {
                string sql = @"select C.COLUMN_NAME FROM
                                    INFORMATION_SCHEMA.TABLE_CONSTRAINTS T
                                    JOIN INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE C
                                    ON C.CONSTRAINT_NAME = T.CONSTRAINT_NAME
                                    WHERE
                                    C.TABLE_NAME = @tableName
                                    and T.CONSTRAINT_TYPE = 'PRIMARY KEY'";

                Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "tableName", tableName },
                };

                string primaryKeyColumn = Query<string>(sql, sqlParameters).FirstOrDefault();
                return primaryKeyColumn;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in GetPrimaryKeyColumnForTable", "", "");
                throw ex;
            }
        }

        /// <summary>
        /// Records a foreign-key link between two tables. The new identity is stored in table._Id,
        /// not _key.
        /// </summary>
        public static DTO_MetaDataTableRelation CreateAPIMetaDataTableRelation(DTO_MetaDataTableRelation table)
        {
            try
            {
                string sql = @"INSERT INTO [MetadataTableRelation]
                                                   ([TableName]
                                                   ,[FK_Name]
                                                   ,[RelatedTableName])
                                             VALUES
                                                   (@tableName
                                                   ,@fk_Name
                                                   ,@relatedTableName)";

                Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "tableName", table.TableName },
                    { "fk_Name", table.FK_Name },
                    { "relatedTableName", table.RelatedTableName},
                };

                int id = ExecuteAndReturnIdentity(sql, sqlParameters);
                table._Id = id;
                return table;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "Exception in CreateAPIMetaDataTableRelation", "", "");
                throw ex;
            }
        }
        /// <summary>
        /// Builds a palette DTO in memory only; nothing is written here. Every string flag becomes
        /// true only for exactly "Y", so "y", "N", null or "" all give false. dataType is parsed by
        /// name into HLDataType, which is why CreateLocationMetadata passes "HLList".
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration load_MetaDataPaletteConfiguration(int fieldKey, string categoryName, string FieldName, string fieldDesc, string dataType, bool available, string filterable, string functionNameText, int CategoryDisplayOrder, int FieldDisplayOrder, string showInUserSettings, string ShowUserSettingsFilter, string addNewVUDefault, int scaleId, int rankOrganizer, string functionName, string measurable, string displayInPalette)
        {
            var paletteResult = new DTO_MetaDataPaletteConfiguration();

            paletteResult.FieldKey = fieldKey;
            paletteResult.CategoryName = categoryName;
            paletteResult.FieldName = FieldName;
            paletteResult.FieldDesc = fieldDesc;
            paletteResult.DataType = Helper.EnumParse<HLDataType>(dataType, false);
            paletteResult.Available = available;
            paletteResult.Filterable = filterable == "Y" ? true : false;
            paletteResult.FunctionNameText = functionNameText;
            paletteResult.CategoryDisplayOrder = CategoryDisplayOrder;
            paletteResult.FieldDisplayOrder = FieldDisplayOrder;
            paletteResult.ShowInUserSettings = showInUserSettings == "Y" ? true : false;
            paletteResult.ShowUserSettingsFilter = ShowUserSettingsFilter == "Y" ? true : false;
            paletteResult.AddNewVUDefault = addNewVUDefault == "Y" ? true : false;
            paletteResult.ScaleId = scaleId;
            paletteResult.RankOrganizer = rankOrganizer;
            paletteResult.FunctionName = functionName;
            paletteResult.Measurable = (measurable == "Y") ? true : false;
            paletteResult.DisplayInPalette = displayInPalette == "Y" ? true : false;
            return paletteResult;
        }
        private static List<DTO_MetaDataBin> _internaldefaultmatchbinlist = null;
        /// <summary>
        /// Shared base queries for default filters and filters. Their trailing WHERE clause is what
        /// lets GetDefaultFilterForFieldKey and GetMetaDataFilter append AND terms.
        /// </summary>
        private static string sqlGetMetaDataDefaultFilters = @"SELECT [Id]
                                                    ,[Available]
                                                    ,[fk_MetadataFilterId] AS MetaDataFilterId
                                                    ,MeasureMetaDataId
                                                    ,FilterMetaDataId
                                                    ,FilterValue as _FilterValue
                                                        FROM [MapDefaultFilters]
                                                        WHERE Available = 1 ";
        private static string sqlGetMetaDataFilters = @"SELECT [Id]
                                                      ,[DataType] as DataTypeString
                                                      ,[FilterCondition]
                                                      ,[DisplayText]
                                                      ,[Available]
                                                      ,[KeyValue]
                                                      ,[DisplayOrder]
                                                      ,[SqlFilterCondition]
                                                      ,[HideInPalette]
                                                  FROM [vwMetadataFilter] 
                                                    WHERE Available = 1";

        /// <summary>
        /// Counts distinct active palette fields on the given table that are marked as closure-set
        /// parents. The join to MetaDataField supplies TableName and isClosureSetParent.
        /// </summary>
        public static int ClosureMetadataValidation(string TableName)
        {
            string sql = @"SELECT COUNT(distinct M.FieldKey) FROM MetaDataPaletteConfiguration M  inner join MetaDataField mf on mf.FieldKey=m.FieldKey  WHERE TableName = @TableName AND isClosureSetParent=1 AND M.DeletedOn IS NULL ";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "TableName", TableName},
                };

            var count = Query<int>(sql, sqlParameters).FirstOrDefault();
            return count;
        }

        /// <summary>
        /// Extends sqlMetadataValues with AND terms, so that base string must end in an open WHERE
        /// clause. When tableName is given, it must also alias MetaDataField as MF. With the
        /// defaults (false, null), it returns non-parent fields from every table. The
        /// ShowInManagerUserSettings = 'N' condition is always applied.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataForClosureSets(bool closureSetParent = false, string tableName = null)
        {
            string sql = sqlMetadataValues;
            sql += @" AND isClosureSetParent= @closureSetParent  AND ShowInManagerUserSettings = 'N' ";
            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "closureSetParent", closureSetParent},
                };
            if (tableName != null)
            {
                sql += " AND MF.TableName=@tableName";
                sqlParameters.Add("tableName", tableName);
            }
            List<DTO_MetaData> metaData = Query<DTO_MetaData>(sql, sqlParameters);
            return metaData;
        }

        /// <summary>
        /// Copies the location template field (key from the LocationMetadata app setting, default
        /// "110") into a new TZCode field under the fixed key 101010. The new field gets the
        /// template's category, tables, fact join key, fact group and drill-through type.
        /// </summary>
        public static void CreateLocationMetadata()
        {
            int locationMetadata = Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("LocationMetadata", "110"));
            var metadata = GetMetaDataWithColumnDetails(locationMetadata).FirstOrDefault();
            var location = GetMetaDataWithColumnDetails(101010).FirstOrDefault();

            // The location == null check makes the method run once: after the first run, key
            // 101010 exists and later calls do nothing. A missing template or a non-positive
            // FieldKey also skips creation.
            if (metadata != null && metadata.FieldKey > 0 && location == null)
            {
                int fieldKey = 101010;
                var paletteDto = new DTO_MetaDataPaletteConfiguration();
                paletteDto = load_MetaDataPaletteConfiguration(fieldKey, metadata.CategoryName, "TZCode", "Users timezone as per location", "HLList", true, "Y", null, 999, 0, "N", "Y", "N", 0, 0, null, "N", "N");
                // The palette entry is created before the field row, both under the same fieldKey.
                create_metadataEntry(paletteDto);

                create_metadataField(fieldKey, "TZCode", metadata.SqlTableName1, null, null, metadata.SqlFactTableName, metadata.SqlFactTableJoinKey, metadata.SqlFactGroupName, "N", metadata.DrillThruType, "_key", null, null);
            }
        }

        /// <summary>
        /// Returns the first relation from tablename to relatedtablename, or null when none exists.
        /// Only TableName, FK_Name and RelatedTableName are filled.
        /// </summary>
        public static DTO_MetaDataTableRelation GetMetadataTableRelation(string tablename, string relatedtablename)
        {
            string sql = @"select  mtr.TableName, mtr.FK_Name, mtr.RelatedTableName
                        FROM MetadataTableRelation mtr
                        WHERE TableName = @tablename
                        and RelatedTableName = @relatedtablename";

            Dictionary<string, object> sqlParameters = new Dictionary<string, object>
                {
                    { "TableName", tablename},
                    { "RelatedTableName", relatedtablename},
                };
            DTO_MetaDataTableRelation metaDataTableRelation = Query<DTO_MetaDataTableRelation>(sql, sqlParameters).FirstOrDefault();
            return metaDataTableRelation;
        }

        /// <summary>
        /// Returns the dimension primary keys that match a filter. Only Int and List data types run
        /// a query; every other type returns an empty list. Null keys come back as 0 through
        /// ISNULL.
        /// </summary>
        public static List<int> GetDimension_KeySet(Helper.HLDataType datatype, string dim_tablename, string pkname, 
                                                    string columnname,  string matchoperator, string filterValueList, string filterCondition)
        {
            List<int> dimensionKeys = new List<int>();
            if (datatype == HLDataType.Int || datatype == HLDataType.List)
            {
                string sql1 = "";
                // A non-empty filterCondition is used as the whole WHERE clause, and columnname
                // and filterValueList are then ignored.
                if (filterCondition != null && filterCondition != "")
                {
                    sql1 = "select ISNULL(" + pkname + ", 0) from " + dim_tablename + " where " + filterCondition;
                }
                else
                { 
                    // filterValueList goes into the SQL as text, so it must already be a formatted
                    // list such as "4,9" or "'a','b'". That example gives "RegionId in ( 4,9 )".
                    // If the list contains "(unknown)" anywhere, the whole test becomes IS NULL
                    // and the other values are dropped.
                    sql1 = "select ISNULL(" + pkname + ", 0) from " + dim_tablename + " where " + columnname + " " + (filterValueList.Contains("(unknown)") ? " is NULL " : " in ( " + filterValueList + " ) ");
                }
                dimensionKeys = Query<int>(sql1);
            }
            return dimensionKeys;
        }

        /// <summary>
        /// Runs two queries. The first turns field keys into the distinct tables they use, taking
        /// FactTableName when set and TableName otherwise. The second reads each of those tables'
        /// PrimaryKeyName from metadatatable.
        /// </summary>
        public static List<string> GetPrimaryKeysforTables(List<int> MetadataIds)
        {
            string fieldKeys = "Select distinct ISNULL(FactTableName,TableName) from metadatafield where Fieldkey in ";
            string mdFieldKeyList = "(";
            // Each integer id is written straight into the IN list. A trailing comma follows each
            // one and is cut off below, so [3, 7] becomes "(3,7)".
            foreach (int ids in MetadataIds)
            {
                mdFieldKeyList += ids + ",";          
            }
            mdFieldKeyList = mdFieldKeyList.Substring(0, mdFieldKeyList.Length - 1) + ")";
            fieldKeys += mdFieldKeyList;

            List<string> tableNames = Query<string>(fieldKeys);

            string primaryKeys = "Select CONCAT(TableName, PrimaryKeyName) from metadatatable where TableName in ";
            Dictionary<string, object> tableParameters = new Dictionary<string, object>();
            string tableNamesString = "(";
            foreach (string tableName in tableNames)
            {
                // Table names are passed as numbered parameters @tableName0, @tableName1, and so
                // on, not as inline text. The count before each Add gives the next index.
                string parameterName = "tableName" + tableParameters.Count;
                tableNamesString += "@" + parameterName + ",";
                tableParameters.Add(parameterName, tableName);
            }
            tableNamesString = tableNamesString.Substring(0, tableNamesString.Length - 1) + ")";

            primaryKeys += tableNamesString;

            // Each result is the table name joined directly to its primary key name with no
            // separator. For example, "Sales" and "SaleId" give "SalesSaleId".
            List<string> tablePKs = Query<string>(primaryKeys, tableParameters);

            return tablePKs;
        }
    }
}
