/*
 * Static data-access methods read and write the metadata tables (MetaDataTable,
 * MetaDataTableRelation, MetaDataField, MetaDataPaletteConfiguration, MetaDataSSOMap) and SQL
 * Server catalog views (sys.synonyms, sys.tables, INFORMATION_SCHEMA.COLUMNS). Each method builds
 * a SQL string and a dictionary of named parameters, whose keys omit the @ prefix, and hands both
 * to the inherited Query<T>, Execute or ExecuteAndReturnIdentity. Single-row lookups take
 * FirstOrDefault, so a missing row yields null or 0 instead of an exception. Write methods turn
 * empty or null DTO values into SqlTypes nulls and booleans into "Y"/"N" flags, then return the
 * DTO on success or null when nothing changed. Several statements (sqlSelectMetadataTable,
 * sqlUpdateMetaDataField, sqlUpdateMetaData, sqlCreateMetaDataEntry, sqlCreateMetadataField) are
 * declared elsewhere in this partial class.
 */
namespace Foundations.CommonPlatform.DataLayer
{
    using ValtaTo.DataTransferObjects;
    using ValtaTo.Utilities;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.SqlTypes;

    public partial class MetaDataDAL : BaseDAL
    {
        /// <summary>
        /// Resolves a synonym to the base_object_name stored in sys.synonyms, returned exactly as
        /// stored, so it can carry database and schema parts. When no synonym has that name,
        /// FirstOrDefault over an empty list of strings gives null.
        /// </summary>
        public static string CheckIfTableNameIsSynonym(string tableName)
        {
            var query = @"select base_object_name from sys.synonyms where name = @tableName";

            var parameters = new Dictionary<string, object>
            {
                { "tableName", tableName }
            };
            var tableBaseName = Query<string>(query, parameters).FirstOrDefault();
            return tableBaseName;
        }
        /// <summary>
        /// Returns the relations whose source table has the given name, joining MetadataTable twice
        /// to turn both id foreign keys into table names. The WHERE filter on MDT_t.TableName drops
        /// rows whose fk_TableName matches no table, while an unmatched fk_RelatedTableName still
        /// yields a row with a null RelatedTableName. The list is empty when there are no
        /// relations.
        /// </summary>
        public static List<DTO_MetaDataTableRelation> GetMetaDataTableRelation(string tableName)
        {
            var query = @"Select MDT_t.TableName as TableName
                                                                        ,MDR.FK_Name
                                                                        ,MDT_r.TableName as RelatedTableName
                                                                from MetaDataTableRelation MDR left join MetadataTable MDT_t on MDR.fk_TableName=MDT_t.Id
                                                                left join MetadataTable MDT_r on MDR.fk_RelatedTableName=MDT_r.Id WHERE MDT_t.[TableName] = @tableName";

            var parameters = new Dictionary<string, object>
            {
                { "tableName", tableName }
            };
            var metaDataTableRelations = Query<DTO_MetaDataTableRelation>(query, parameters);
            return metaDataTableRelations;
        }
        /// <summary>
        /// Reads all MetaDataTable rows with the shared sqlSelectMetadataTable statement, passing
        /// an empty parameter dictionary.
        /// </summary>
        public static List<DTO_MetaDataTable> GetMetaDataTables()
        {
            return Query<DTO_MetaDataTable>(sqlSelectMetadataTable, new Dictionary<string, object>());
        }
        /// <summary>
        /// Lists the columns of a table reached through a synonym in two steps: first it takes the
        /// database part of the synonym's base object, then it queries that database's
        /// INFORMATION_SCHEMA.COLUMNS.
        /// </summary>
        public static List<string> GetMDTColumns(string table)
        {
            var parameters = new Dictionary<string, object>
            {
                { "table", table }
            };
            // ParseName with part 3 counts from the right of a dotted name, so a base object
            // [SalesDb].[dbo].[Orders] gives SalesDb, and a two-part name such as [dbo].[Orders]
            // gives NULL.
            var query = "select ParseName(base_object_name,3) from sys.synonyms where name = @table";
            var dataDb = Query<string>(query, parameters).FirstOrDefault();
            // The database name is spliced into the text because an identifier cannot be a
            // parameter. The same dictionary is reused, so @table filters TABLE_NAME by the
            // synonym's own name, which finds columns only when the base table has that same name.
            query = "SELECT COLUMN_NAME FROM " + dataDb + ".INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table";

            return Query<string>(query, parameters);
        }

        /// <summary>
        /// Returns only rows where both TableType and TableName are set. The five columns are the
        /// same as in GetMetaDataTable, so the same DTO mapping applies.
        /// </summary>
        public static List<DTO_MetaDataTable> GetNonNullTableTypeMetaDataTables()
        {
            var query = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable] WHERE TableType is not null and TableName is not null";

            return Query<DTO_MetaDataTable>(query, new Dictionary<string, object>());
        }

        /// <summary>
        /// This method safely gets one meta data entry.  If there are none it returns null.
        /// </summary>
        /// <param name="tableName">The name of the table being queried</param>
        /// <returns>Returns the first matching entry</returns>
        public static DTO_MetaDataTable GetMetaDataTable(string tableName)
        {
            // An exact match on TableName; the query has no ORDER BY, so if several rows share a
            // name, which one comes first is not fixed.
            var query = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable] WHERE[TableName] = @tableName";

            var parameters = new Dictionary<string, object>
            {
                { "tableName", tableName }
            };

            var metaDataTable = Query<DTO_MetaDataTable>(query, parameters).FirstOrDefault();

            return metaDataTable;
        }

        /// <summary>
        /// Loads one MetaDataField by its _idkey and returns null when the row is missing or
        /// soft-deleted (DeletedOn set). The aliases FieldId, DrillThruDefaultString and
        /// GetFilterfromFact line up the SQL columns with DTO property names, and the drill-through
        /// default is read into a string-typed member that the DTO converts.
        /// </summary>
        public static DTO_MetaDataField GetMetaDataField(int fieldId)
        {
            var query = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null  AND [_idkey] = @fieldId";

            var parameters = new Dictionary<string, object>
            {
                { "fieldId", fieldId }
            };

            var metaDataField = Query<DTO_MetaDataField>(query, parameters).FirstOrDefault();

            return metaDataField;
        }
        /// <summary>
        /// Returns every non-deleted field, joined with its palette configuration, fact table, fact
        /// group and drill-through type. The palette columns are folded into a nested DTO_MetaData
        /// on each field.
        /// </summary>
        public static List<DTO_MetaDataField> GetMetaDataFieldsWithMetadata(List<ValtaTo.DataTransferObjects.Conditions> conditions = null)
        {
            try
            {
                var parameters = new Dictionary<string, object>();
                // The WHERE clause runs after the left joins. A field with no palette row has all
                // MD columns null, so it passes MD.DeletedOn is null and is kept; a field whose
                // palette row is soft-deleted is dropped. Text columns are trimmed in SQL, and
                // flag and type columns are read into string-typed aliases for the DTO to convert.
                var query = @"SELECT [_idkey] as FieldId
                            ,MDF.[FieldKey],MDF.[ColumnName]   ,MDF.[TableName]
                            ,MDF.[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,MDFG.[FactGroupName] 
                            ,MDTT.[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
						   ,MD.[FieldKey] as MD_FieldKey
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,MD.[Available] As Available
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
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,[Fact_Filter]
                                  ,[fk_DrillThruTypeId]
                                  ,[fk_FactGroupId]
                                  ,[fk_CategoryId]
													FROM [MetaDataField] MDF
													left join MetaDataPaletteConfiguration MD
                                                    on MDF.FieldKey =  MD.FieldKey 
                                                    left join MetaDataTable MTF on  MTF.Id = MDF.fk_factTable
                                                    left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key 
                                                    left join MetaDataDrillThruType MDTT on MDTT._key = MDF.fk_DrillThruTypeId
                                                    WHERE MDF.DeletedOn is null  AND MD.DeletedOn is null ";

                // Rows arrive flat in DTO_Metadata_MetaDataField, with field and palette columns
                // side by side, and are regrouped below.
                var metadataFields = Query<DTO_Metadata_MetaDataField>(query, parameters);

                // A null result becomes an empty list. MetaData is built only when MD_FieldKey is
                // non-null, meaning a palette row matched; otherwise it stays null. Missing
                // palette values get defaults: flags false, ScaleId and RankOrganizer 0,
                // Cardinality -1, DisplayRows 50, and DataType the enum's default member.
                var metaDataFields = metadataFields != null
                    ? metadataFields.Select(m => new DTO_MetaDataField
                    {
                        AliasName = m.AliasName,
                        FieldKey = m.FieldKey,
                        FieldId = m.FieldId,
                        ColumnName = m.ColumnName,
                        TableName = m.TableName,
                        DimensionTableJoinKey = m.DimensionTableJoinKey,
                        DrillThruDefault = m.DrillThruDefault,
                        DrillThruType = m.DrillThruType,
                        FactFilter = m.FactFilter,
                        FactGroupName = m.FactGroupName,
                        FactTableJoinKey = m.FactTableJoinKey,
                        FactTableName = m.FactTableName,
                        Get_FilterfromFact = m.Get_FilterfromFact,
                        SqlFilter = m.SqlFilter,
                        Fk_FactGroupId = m.Fk_FactGroupId,
                        Fk_DrillThruTypeId = m.Fk_DrillThruTypeId,
                        MetaData = m.MD_FieldKey != null
                                            ? new DTO_MetaData()
                                            {
                                                FieldKey = m.MD_FieldKey ?? 0,
                                                CategoryName = m.CategoryName,
                                                FieldName = m.FieldName,
                                                FieldDesc = m.FieldDesc,
                                                DataType = m.DataType ?? default(Helper.HLDataType),
                                                DisplayInPalette = m.DisplayInPalette ?? false,
                                                Available = m.Available ?? false,
                                                Measurable = m.Measurable ?? false,
                                                Filterable = m.Filterable ?? false,
                                                FunctionNameText = m.FunctionNameText,
                                                CategoryDisplayOrder = m.CategoryDisplayOrder,
                                                FieldDisplayOrder = m.FieldDisplayOrder,
                                                ShowInUserSettings = m.ShowInUserSettings ?? false,
                                                ShowUserSettingsFilter = m.ShowUserSettingsFilter ?? false,
                                                AddNewVUDefault = m.AddNewVUDefault ?? false,
                                                ScaleId = m.ScaleId ?? 0,
                                                RankOrganizer = m.RankOrganizer ?? 0,
                                                Cardinality = m.Cardinality ?? -1,
                                                DisplayRows = m.DisplayRows ?? 50,
                                                IsPii = m.IsPii ?? false,
                                                Fk_CategoryId=m.Fk_CategoryId
                                            }
                                            : null
                    }).ToList()
                    : new List<DTO_MetaDataField>();

                return metaDataFields;
            }
            catch (Exception ex)
            {
                // The failure is logged with a fixed message and then thrown again, so callers
                // still see the exception.
                ErrorHandler.AppHandleError(ex, "Error in fetching MetadaFields in GetMetaDataFieldsWithMetadata");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the number of tables in the current database's sys.tables with this name, which
        /// is 0 when there are none. Views and synonyms are not listed in sys.tables, so a synonym
        /// name also gives 0.
        /// </summary>
        public static int CheckIfTableExists(string tableName)
        {
            var query = @"Select count(object_id)
                                from sys.tables
                                where [name] = @tableName";

            var parameters = new Dictionary<string, object>
            {
                { "tableName", tableName }
            };

            var tableExists = Query<int>(query, parameters).FirstOrDefault();

            return tableExists;
        }

        /// <summary>
        /// The same count, but run against another database's catalog. The database name is
        /// formatted into the text as a prefix, so "SalesDb" gives "from SalesDb.sys.tables"; the
        /// table name stays a parameter.
        /// </summary>
        public static int CheckIfTableExistsinDataDb(string tableName, string dataDb)
        {
            var query = string.Format(@"Select count(object_id)
                                from {0}.sys.tables
                                where [name] = @tableName", dataDb);

            var parameters = new Dictionary<string, object>
            {
                { "tableName", tableName }
            };

            var tableExists = Query<int>(query, parameters).FirstOrDefault();

            return tableExists;
        }

        /// <summary>
        /// Updates the MetaDataField row whose _idkey is FieldId through sqlUpdateMetaDataField. It
        /// returns the same input DTO, not a reread, when at least one row changed, and null when
        /// none did.
        /// </summary>
        public static DTO_MetaDataField UpdateMetaDataField(DTO_MetaDataField metaDataField)
        {
            // Strings that are null or empty go as SqlString.Null; all others are trimmed, so "
            // Sales " is stored as "Sales". Both branches of each ?: need a common type; string
            // converts implicitly to SqlString, so non-null text is also passed as SqlString. The
            // casts to object and SqlInt32 serve the same purpose for the bool and the ids.
            var parameters = new Dictionary<string, object>
        {
            { "fieldKey", metaDataField.FieldKey },
            { "columnName", metaDataField.ColumnName },
            { "tableName", metaDataField.TableName },
            { "aliasName", ((string.IsNullOrEmpty(metaDataField.AliasName))) ? (SqlString)System.Data.SqlTypes.SqlString.Null : metaDataField.AliasName.Trim() },
            { "sqlFilter",  ((string.IsNullOrEmpty(metaDataField.SqlFilter))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.SqlFilter.Trim() },
            { "factTableName",  ((string.IsNullOrEmpty(metaDataField.FactTableName))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactTableName.Trim() },
            { "factTableJoinKey",  ((string.IsNullOrEmpty(metaDataField.FactTableJoinKey))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactTableJoinKey.Trim() },
            { "factGroupName",  ((string.IsNullOrEmpty(metaDataField.FactGroupName))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactGroupName.Trim() },
            { "drillThruDefault", metaDataField.DrillThruDefault ? "Y" : "N" },
            { "drillThruType", ((string.IsNullOrEmpty(metaDataField.DrillThruType))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.DrillThruType.Trim() },
            { "dimensionTableJoinKey",  ((string.IsNullOrEmpty(metaDataField.DimensionTableJoinKey))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.DimensionTableJoinKey.Trim() },
            { "get_filterfromFact", ((metaDataField.Get_FilterfromFact.HasValue) ? (object)metaDataField.Get_FilterfromFact.Value: (SqlBoolean)System.Data.SqlTypes.SqlBoolean.Null) },
            { "fact_Filter",  ((string.IsNullOrEmpty(metaDataField.FactFilter))) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactFilter.Trim() },
            { "idKey", metaDataField.FieldId },
            { "fk_DrillThruTypeId",  (metaDataField.Fk_DrillThruTypeId != null) ? (SqlInt32)metaDataField.Fk_DrillThruTypeId.Value : (SqlInt32)System.Data.SqlTypes.SqlInt32.Null },
            { "fk_FactGroupId",  (metaDataField.Fk_FactGroupId != null) ? (SqlInt32)metaDataField.Fk_FactGroupId.Value : (SqlInt32)System.Data.SqlTypes.SqlInt32.Null }
        };
            int rowsAffected = Execute(sqlUpdateMetaDataField, parameters);

            return rowsAffected > 0 ? metaDataField : null;
        }

        /// <summary>
        /// Updates the palette configuration row keyed by fieldKey through sqlUpdateMetaData and
        /// returns the DTO when a row changed, otherwise null. Most flags go as "Y"/"N", but
        /// available and isPii are passed as plain bools. The display orders go through
        /// Helper.ConvertToInt32 only when they are non-null and become SqlInt32.Null otherwise.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration UpdateMetaData(DTO_MetaDataPaletteConfiguration metaData)
        {
            var parameters = new Dictionary<string, object>
    {
        { "categoryName", metaData.CategoryName },
        { "fieldName", metaData.FieldName },
        { "fieldDesc", metaData.FieldDesc },
        { "dataType", metaData.DataType.ToString() },
        { "displayInPalette", metaData.DisplayInPalette ? "Y" : "N" },
        { "available", metaData.Available },
        { "filterable", metaData.Filterable ? "Y" : "N" },
        { "measurable", metaData.Measurable ? "Y" : "N" },
        { "functionNameText", ((string.IsNullOrEmpty(metaData.FunctionNameText)) ?(SqlString)System.Data.SqlTypes.SqlString.Null :metaData.FunctionNameText.Trim()) },
        { "categoryDisplayOrder",  ((metaData.CategoryDisplayOrder == null) ? (SqlInt32)System.Data.SqlTypes.SqlInt32.Null :(SqlInt32)Helper.ConvertToInt32(metaData.CategoryDisplayOrder)) },
        { "fieldDisplayOrder",  ((metaData.FieldDisplayOrder == null) ? (SqlInt32)System.Data.SqlTypes.SqlInt32.Null :(SqlInt32)Helper.ConvertToInt32(metaData.FieldDisplayOrder)) },
        { "showInUserSettings", metaData.ShowInUserSettings ? "Y" : "N" },
        { "showUserSettingsFilter", metaData.ShowUserSettingsFilter ? "Y" : "N" },
        { "addNewVUDefault", metaData.AddNewVUDefault ? "Y" : "N" },
        { "scaleId", metaData.ScaleId },
        { "rankOrganizer", metaData.RankOrganizer },
        { "functionName",  ((string.IsNullOrEmpty(metaData.FunctionName)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaData.FunctionName.Trim()) },
        { "cardinality", metaData.Cardinality },
        { "displayRows", metaData.DisplayRows },
        { "isPii", metaData.IsPii },
        { "fieldKey", metaData.FieldKey },
        { "fk_CategoryId",  (metaData.Fk_CategoryId != null) ? (SqlInt32) metaData.Fk_CategoryId : (SqlInt32) System.Data.SqlTypes.SqlInt32.Null },
        { "isClosureSetParent", metaData.isClosureSetParent }
    };

            int rowsAffected = Execute(sqlUpdateMetaData, parameters);

            return rowsAffected > 0 ? metaData : null;
        }

        /// <summary>
        /// Inserts a palette configuration only when no row with the same fieldKey exists. When one
        /// does exist, identity stays -1 and null is returned, so null means either a duplicate or
        /// an insert that gave no positive identity. Unlike UpdateMetaData, this insert supplies no
        /// cardinality, displayRows or isClosureSetParent parameters.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration create_metadataEntry(DTO_MetaDataPaletteConfiguration metaData)
        {
            var identity = -1;
            // The existence check compares the fieldKey column against the key's string form.
            if (!SchemaInitHelper.check_row_exist("MetaDataPaletteConfiguration", "fieldKey", metaData.FieldKey.ToString()))
            {
                var parameters = new Dictionary<string, object>
            {
                { "categoryName", metaData.CategoryName },
                { "fieldName", metaData.FieldName },
                { "fieldDesc", metaData.FieldDesc },
                { "dataType", metaData.DataType.ToString() }, 
                { "displayInPalette", metaData.DisplayInPalette ? "Y" : "N" },
                { "available", metaData.Available },
                { "filterable", metaData.Filterable ? "Y" : "N" }, 
                { "measurable", metaData.Measurable ? "Y" : "N" },
                { "functionNameText", (string.IsNullOrEmpty(metaData.FunctionNameText))? (SqlString)System.Data.SqlTypes.SqlString.Null :  metaData.FunctionNameText.Trim() },
                { "categoryDisplayOrder",  (metaData.CategoryDisplayOrder == null)? (SqlInt32)System.Data.SqlTypes.SqlInt32.Null : (SqlInt32)Helper.ConvertToInt32(metaData.CategoryDisplayOrder) },
                { "fieldDisplayOrder",  (metaData.FieldDisplayOrder == null)? (SqlInt32)System.Data.SqlTypes.SqlInt32.Null : (SqlInt32)Helper.ConvertToInt32(metaData.FieldDisplayOrder) },
                { "showInUserSettings", metaData.ShowInUserSettings ? "Y" : "N" },
                { "showUserSettingsFilter", metaData.ShowUserSettingsFilter ? "Y" : "N" },
                { "addNewVUDefault", metaData.AddNewVUDefault ? "Y" : "N" },
                { "scaleId", metaData.ScaleId },
                { "rankOrganizer", metaData.RankOrganizer },
                { "functionName", ((string.IsNullOrEmpty(metaData.FunctionName)) ? (SqlString)System.Data.SqlTypes.SqlString.Null : metaData.FunctionName.Trim()) },
                { "isPii", metaData.IsPii },
                { "fieldKey", metaData.FieldKey },
                {"fk_CategoryId", (metaData.Fk_CategoryId== null)? (SqlInt32)System.Data.SqlTypes.SqlInt32.Null: (SqlInt32)metaData.Fk_CategoryId }
            };
                identity = ExecuteAndReturnIdentity(sqlCreateMetaDataEntry, parameters);
            }

            return identity > 0 ? metaData :null;
        }

        /// <summary>
        /// Deletes the palette configuration row for fieldKey, but only after check_row_exist finds
        /// it. It returns false both when no row exists and when the DELETE affects nothing. A null
        /// fieldKey throws at ToString before any query runs.
        /// </summary>
        public static bool delete_metadataEntry(string fieldKey)
        {
            if (SchemaInitHelper.check_row_exist("MetaDataPaletteConfiguration", "fieldKey", fieldKey.ToString()))
            {
                var query = @"DELETE FROM MetaDataPaletteConfiguration WHERE fieldKey = @fieldKey";

                var parameters = new Dictionary<string, object>
            {
                { "fieldKey", fieldKey }
            };

                var rowsAffected = Execute(query, parameters);

                return rowsAffected > 0;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inserts a MetaDataField and then reads it back through GetMetaDataField with the
        /// returned identity. The result therefore shows the stored values, such as trimmed text,
        /// NULLs and the new FieldId, and it is null if that identity matches no non-deleted
        /// _idkey.
        /// </summary>
        public static DTO_MetaDataField create_metadataField(DTO_MetaDataField metaDataField)
        {
            var parameters = new Dictionary<string, object>
        {
            { "columnName", metaDataField.ColumnName },
            { "tableName", metaDataField.TableName },
            { "aliasName",  (string.IsNullOrEmpty(metaDataField.AliasName)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.AliasName.Trim() },
            { "sqlFilter",  (string.IsNullOrEmpty(metaDataField.SqlFilter)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.SqlFilter.Trim() },
            { "factTableName",  (string.IsNullOrEmpty(metaDataField.FactTableName)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactTableName.Trim() },
            { "factTableJoinKey",  (string.IsNullOrEmpty(metaDataField.FactTableJoinKey)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactTableJoinKey.Trim() },
            { "factGroupName",  (string.IsNullOrEmpty(metaDataField.FactGroupName)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactGroupName.Trim() },
            { "drillThruDefault", metaDataField.DrillThruDefault ? "Y" : "N" },
            { "drillThruType",  (string.IsNullOrEmpty(metaDataField.DrillThruType)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.DrillThruType.Trim() },
            { "dimensionTableJoinKey",  (string.IsNullOrEmpty(metaDataField.DimensionTableJoinKey)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.DimensionTableJoinKey.Trim() },
            { "get_filterfromFact",  (metaDataField.Get_FilterfromFact.HasValue)?(object)metaDataField.Get_FilterfromFact: (SqlBoolean)System.Data.SqlTypes.SqlBoolean.Null },
            { "fact_Filter",  (string.IsNullOrEmpty(metaDataField.FactFilter)) ? (SqlString)System.Data.SqlTypes.SqlString.Null :metaDataField.FactFilter.Trim() },
            { "fieldKey", metaDataField.FieldKey },
            { "fk_DrillThruTypeId",  (metaDataField.Fk_DrillThruTypeId != null) ? (SqlInt32)metaDataField.Fk_DrillThruTypeId.Value : (SqlInt32)System.Data.SqlTypes.SqlInt32.Null },
            { "fk_FactGroupId",  (metaDataField.Fk_FactGroupId != null) ? (SqlInt32)metaDataField.Fk_FactGroupId.Value : (SqlInt32)System.Data.SqlTypes.SqlInt32.Null }
        };
            // The new identity is used as the _idkey for the read-back below.
            var identity = ExecuteAndReturnIdentity(sqlCreateMetadataField, parameters);

            return GetMetaDataField(identity);
        }
    
        /// <summary>
        /// Fetch the distinct SSO claim strings with their meta data ids.
        /// </summary>
        public static List<DTO_MetaDataSSOProvider> GetMetaDataFromSSOProvider()
        {
            // Returns distinct pairs of claim string and metadata id, sorted by claim string, so
            // one claim string appears once for each MetadataId it maps to. Null is passed for the
            // parameters here, where the other queries pass an empty dictionary.
            string query = @"SELECT distinct val_ClaimString,MetadataId FROM MetaDataSSOMap mds order by val_ClaimString";
            return Query<DTO_MetaDataSSOProvider>(query, null);
        }
    }
}
