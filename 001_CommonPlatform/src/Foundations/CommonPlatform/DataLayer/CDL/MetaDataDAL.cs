/*
 * Holds the SQL text this data layer runs against the metadata tables, plus two static helpers.
 * The queries read palette configuration rows (MetaDataPaletteConfiguration) joined to their
 * column mappings (MetaDataField), table definitions (MetaDataTable), fact groups and
 * drill-through types; others update or insert those rows and insert filter rows. A palette entry
 * and its MetaDataField row are written by separate statements linked only by FieldKey. The join
 * queries use inner joins on that key, so they show a field only once both rows exist. The static
 * part creates the MapDefaultFilters table and keeps a shared map from an int key to a closure
 * list, filled through AddToClosureMap and read through GetClosureListForMetadata.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;

namespace Foundations.CommonPlatform.DataLayer
{

    public partial class MetaDataDAL : BaseDAL
    {
        #region MetaData Palette Configurations
        /// <summary>
        /// Returns only fields shown in the palette: DisplayInPalette must be exactly 'Y',
        /// Available must be 1, and DeletedOn must be null. LTRIM(RTRIM()) strips leading and
        /// trailing blanks, so ' Sales ' comes back as 'Sales'. The aliases are the column names
        /// the result exposes, so code that maps rows by name depends on them staying unchanged.
        /// </summary>
        private const string metaDataPaletteSql = @"SELECT     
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
                                    WHERE DisplayInPalette = 'Y' AND m.Available = 1 AND m.DeletedOn is null";

        /// <summary>
        /// Same columns and trimming as metaDataPaletteSql but without the DisplayInPalette filter.
        /// It therefore also returns available, undeleted fields hidden from the palette, and
        /// DisplayInPaletteString tells them apart. If further conditions are appended, the
        /// trailing space keeps them from running into "null", and they must start with AND.
        /// </summary>
        private const string metaDataSql = @"SELECT     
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
                                    WHERE m.Available = 1 AND m.DeletedOn is null ";

        /// <summary>
        /// Resolves each available field to its physical column, table, fact table and join keys.
        /// MT is matched on trimmed, upper-cased table names, so MetaDataField.TableName ' sales '
        /// finds MetaDataTable row 'SALES'. The isnull fallbacks cover a field with no fact table:
        /// when MF.fk_factTable is null, every MTF column is null, so FactTableName becomes
        /// MF.TableName, FactTableName_PK and FactTableJoinKey become MT.PrimaryKeyName, and
        /// FactDrillGroup is null because MDFG is joined through MTF. AliasName prefers
        /// MF.AliasName over MT.AliasName. DISTINCT removes only rows identical in every selected
        /// column. FieldDesc is unqualified, so it must stay a column of just one joined table or
        /// SQL Server reports it as ambiguous.
        /// </summary>
        private const string metaDataSqlWithColNames = @"SELECT DISTINCT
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
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null ";

        /// <summary>
        /// Same joins, filter and fallbacks as metaDataSqlWithColNames, with two differences. It
        /// has no DISTINCT, so identical rows produced by the joins are all kept. It also uses
        /// different aliases: DataType, ScaleId, FunctionNameText, TableName and PrimaryKeyName
        /// replace DataTypeString, ScaleIdSmallInt, FunctionNameTextString, SqlTableName1 and
        /// SqlTableName1_pk. Row mapping that reads this query must use these names.
        /// </summary>
        private const string metaDataSqlWithColNames1 = @"SELECT 
                                        MT.TableType as TableType,
                                        M.FieldKey,
                                        LTRIM(RTRIM(M.CategoryName)) as CategoryName, 
                                        LTRIM(RTRIM(M.FieldName)) as FieldName, 
                                        LTRIM(RTRIM(FieldDesc)) as FieldDesc, 
                                        LTRIM(RTRIM(M.DataType)) as DataType,
                                        --M.FieldType,
                                        M.ScaleId ,
                                        M.RankOrganizer,
                                        M.ShowInUserSettings as ShowInUserSettingsString,
                                        M.ShowUserSettingsFilter as ShowUserSettingsFilterString,
                                        LTRIM(RTRIM(M.FunctionName)) as FunctionName,
                                        LTRIM(RTRIM(M.FunctionNameText)) as FunctionNameText,
                                        LTRIM(RTRIM(MF.ColumnName)) as ColumnName,
                                        LTRIM(RTRIM(MT.TableName)) as TableName,
                                        LTRIM(RTRIM(MT.PrimaryKeyName)) as PrimaryKeyName, LTRIM(RTRIM(isnull(MF.AliasName,MT.AliasName))) as AliasName, 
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
                                    WHERE M.Available = 1 AND M.DeletedOn is null AND MF.DeletedOn is null ";
        #endregion

        /// <summary>
        /// Lists every undeleted palette entry with its field mapping, whether or not it is
        /// Available, which is returned as a column. The inner join drops entries that have no
        /// MetaDataField row. The MF name columns are returned untrimmed, unlike the queries above.
        /// SqlFactTableName is the text stored in MF.FactTableName. SqlFactGroupName comes from the
        /// table that fk_factTable points to, and DrillThruType comes from fk_DrillThruTypeId, so
        /// the two can describe different sources.
        /// </summary>
        private const string sqlMetadataValues = @"SELECT [_internalkey]
                                  ,M.[FieldKey]
                                  ,LTRIM(RTRIM([CategoryName])) as CategoryName
                                  ,LTRIM(RTRIM([FieldName])) as FieldName
                                  ,LTRIM(RTRIM([FieldDesc])) as FieldDesc
                                  ,[DataType] as DataTypeString
                                  ,[DisplayInPalette] as DisplayInPaletteString
                                  ,M.[Available] As Available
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
                                  ,MF.[ColumnName] As SqlColumnName1
								  ,MF.[TableName] As SqlTableName1
								  ,MF.[AliasName] As SqlAliasName1
								  ,MF.[SqlFilter] 
								  ,MF.[FactTableName] as SqlFactTableName
								  ,MF.[FactTableJoinKey] as SqlFactTableJoinKey
								  ,LTRIM(RTRIM(MDFG.FactGroupName)) as SqlFactGroupName
								  ,MF.[DrillThruDefault] 
								  ,MDTT.[DrillThruType]
								  ,MF.[DimensionTableJoinKey]
								  ,MF.[Get_filterfromFact]
								  ,MF.[Fact_Filter] as FactFilter
                              FROM MetaDataPaletteConfiguration M
                              INNER JOIN  MetaDataField MF 
                              
                              ON MF.FieldKey = M.FieldKey
                              left join MetaDataTable MTF on  MTF.Id = MF.fk_factTable
                              left join MetaDataFactGroup MDFG on MTF.fk_FactGroup = MDFG._key
                              left join MetaDataDrillThruType MDTT on MDTT._key = MF.fk_DrillThruTypeId
                              Where M.DeletedOn is null";

        /// <summary>
        /// Rewrites one MetaDataField row, chosen by its _idKey (returned as FieldId by
        /// sqlGetMetaDataField), including its FieldKey. All 15 columns are overwritten, so every
        /// parameter must be supplied. With SqlClient a missing value must be DBNull.Value, because
        /// a parameter left at C# null counts as not supplied. fk_factTable is not set here, yet
        /// the join queries take the fact table and fact group from it.
        /// </summary>
        private const string sqlUpdateMetaDataField = @"UPDATE [MetaDataField]
                           SET 
                              [FieldKey] = @fieldKey
                              ,[ColumnName] = @columnName
                              ,[TableName] = @tableName
                              ,[AliasName] = @aliasName
                              ,[SqlFilter] = @sqlFilter
                              ,[FactTableName] = @factTableName
                              ,[FactTableJoinKey] = @factTableJoinKey
                              ,[FactGroupName] = @factGroupName
                              ,[DrillThruDefault] = @drillThruDefault
                              ,[DrillThruType] = @drillThruType
                              ,[DimensionTableJoinKey] = @dimensionTableJoinKey
                              ,[Get_filterfromFact] = @get_filterfromFact
                              ,[Fact_Filter] = @fact_Filter
                              ,[fk_DrillThruTypeId]=@fk_DrillThruTypeId
                              ,[fk_FactGroupId] = @fk_FactGroupId
                            WHERE _idKey = @idKey";

        private const string sqlUpdateMetaData = @"UPDATE MetaDataPaletteConfiguration
                                SET [CategoryName] = @categoryName 
                              ,[FieldName] = @fieldName
                              ,[FieldDesc] = @fieldDesc
                              ,[DataType] = @dataType
                              ,[DisplayInPalette] = @displayInPalette
                              ,[Available] = @available
                              ,[Filterable] = @filterable
                              ,[Measurable] = @measurable
                              ,[FunctionNameText] = @functionNameText
                              ,[CategoryDisplayOrder] = @categoryDisplayOrder
                              ,[FieldDisplayOrder] = @fieldDisplayOrder
                              ,[ShowInUserSettings] = @showInUserSettings
                              ,[ShowUserSettingsFilter] = @showUserSettingsFilter
                              ,[AddNewVUDefault] = @addNewVUDefault
                              ,[ScaleId] = @scaleId
                              ,[RankOrganizer] = @rankOrganizer
                              ,[FunctionName] = @functionName
                              ,[Cardinality] = @cardinality
                              ,[DisplayRows] = @displayRows
                              ,[IsPii] = @isPii
                              ,[fk_CategoryId]=@fk_CategoryId
                              ,[isClosureSetParent] = @isClosureSetParent
                         WHERE [FieldKey] = @fieldKey";

        /// <summary>
        /// Inserts one palette entry with a caller-chosen FieldKey across 20 columns. Cardinality,
        /// DisplayRows and isClosureSetParent are left to their column defaults. The matching
        /// MetaDataField row needs its own insert with the same FieldKey. Until it exists, the
        /// inner-joined queries (metaDataSqlWithColNames, metaDataSqlWithColNames1 and
        /// sqlMetadataValues) do not return this entry.
        /// </summary>
        private const string sqlCreateMetaDataEntry = @"INSERT INTO MetaDataPaletteConfiguration
                                       ([FieldKey]
                                       ,[CategoryName]
                                       ,[FieldName]
                                       ,[FieldDesc]
                                       ,[DataType]
                                       ,[DisplayInPalette]
                                       ,[Available]
                                       ,[Filterable]
                                       ,[Measurable]
                                       ,[FunctionNameText]
                                       ,[CategoryDisplayOrder]
                                       ,[FieldDisplayOrder]
                                       ,[ShowInUserSettings]
                                       ,[ShowUserSettingsFilter]
                                       ,[AddNewVUDefault]
                                       ,[ScaleId]
                                       ,[RankOrganizer]
                                       ,[FunctionName]
                                       ,[IsPii]
                                       ,[fk_CategoryId])
                                 VALUES
                                       (@fieldKey
                                       ,@categoryName
                                       ,@fieldName
                                       ,@fieldDesc
                                       ,@dataType
                                       ,@displayInPalette
                                       ,@available
                                       ,@filterable
                                       ,@measurable
                                       ,@functionNameText
                                       ,@categoryDisplayOrder
                                       ,@fieldDisplayOrder
                                       ,@showInUserSettings
                                       ,@showUserSettingsFilter
                                       ,@addNewVUDefault
                                       ,@scaleId
                                       ,@rankOrganizer
                                       ,@functionName
                                       ,@isPii
                                       ,@fk_CategoryId)";

        /// <summary>
        /// Inserts the column mapping for one FieldKey, with the same 15 columns that
        /// sqlUpdateMetaDataField writes. fk_factTable is not among them. For a new row, MTF
        /// therefore joins to nothing, and the join queries fall back to MF.TableName and MT's keys
        /// for the fact columns.
        /// </summary>
        private const string sqlCreateMetadataField = @"INSERT INTO [MetaDataField]
                                                       ([FieldKey]
                                                       ,[ColumnName]
                                                       ,[TableName]
                                                       ,[AliasName]
                                                       ,[SqlFilter]
                                                       ,[FactTableName]
                                                       ,[FactTableJoinKey]
                                                       ,[FactGroupName]
                                                       ,[DrillThruDefault]
                                                       ,[DrillThruType]
                                                       ,[DimensionTableJoinKey]
                                                       ,[Get_filterfromFact]
                                                       ,[Fact_Filter]
                                                       ,[fk_DrillThruTypeId]
                                                       ,[fk_FactGroupId])
                                                 VALUES
                                                       (@fieldKey
                                                       ,@columnName
                                                       ,@tableName
                                                       ,@aliasName
                                                       ,@sqlFilter
                                                       ,@factTableName
                                                       ,@factTableJoinKey
                                                       ,@factGroupName
                                                       ,@drillThruDefault
                                                       ,@drillThruType
                                                       ,@dimensionTableJoinKey
                                                       ,@get_filterfromFact
                                                       ,@fact_Filter
                                                       ,@fk_DrillThruTypeId
                                                       ,@fk_FactGroupId)";

        private const string sqlGetMetaDataField = @"SELECT [_idkey] as FieldId
                            ,[FieldKey] ,[ColumnName] ,[TableName]
                            ,[AliasName] ,[SqlFilter] ,[FactTableName]
                            ,[FactTableJoinKey] ,[FactGroupName] 
                            ,[DrillThruType]
                            ,[DimensionTableJoinKey] 
                            ,[DrillThruDefault] As DrillThruDefaultString
                           ,[Get_filterfromFact] as GetFilterfromFact
                            ,[Fact_Filter],[fk_DrillThruTypeId],[fk_FactGroupId]
                                FROM [MetaDataField] WHERE DeletedOn is null ";

        /// <summary>
        /// Reads the same palette columns as sqlMetadataValues plus fk_CategoryId, without joining
        /// MetaDataField. It therefore also returns undeleted entries that have no field mapping
        /// yet, and entries that are not Available.
        /// </summary>
        private const string sqlSelectMetadataPaletteConfigurations = @"SELECT [_internalkey]
                                  ,[FieldKey]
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
                                  ,LTRIM(RTRIM([FunctionName])) as FunctionName
                                  ,[Cardinality]
                                  ,[DisplayRows]
                                  ,[IsPii]
                                  ,[fk_CategoryId]
                              FROM  MetaDataPaletteConfiguration WHERE DeletedOn is null ";

        #region MapTableMetadata
        /// <summary>
        /// Returns each relation row with its two table ids translated to names. Both joins are
        /// left joins, so a relation whose id matches no MetadataTable row still appears, with a
        /// null TableName or RelatedTableName. No rows are filtered out.
        /// </summary>
        private const string sqlSelectMetadataTableRelation = @"Select MDT_t.TableName as TableName
                                                                        ,MDR.FK_Name
                                                                        ,MDT_r.TableName as RelatedTableName
                                                                from MetaDataTableRelation MDR left join MetadataTable MDT_t on MDR.fk_TableName=MDT_t.Id
                                                                left join MetadataTable MDT_r on MDR.fk_RelatedTableName=MDT_r.Id";
        #endregion

        #region MetaDataTable
        /// <summary>
        /// Returns every MetaDataTable row with no filter. Id is the value that
        /// MetaDataField.fk_factTable and the relation table's foreign keys refer to.
        /// </summary>
        private const string sqlSelectMetadataTable = @"SELECT [Id] ,[TableName] ,[PrimaryKeyName] 
                                        ,[AliasName],[TableType] FROM [MetaDataTable]";
        #endregion

        /// <summary>
        /// Adds one filter definition with seven parameters to dbo.MetaDataFilter. As with the
        /// other statements, a null value must be passed as DBNull.Value.
        /// </summary>
        private const string sqlInsertMetaDataFilter = @"insert into dbo.MetaDataFilter(DataType, FilterCondition, DisplayText, 
                                                    Available, KeyValue, DisplayOrder, SqlFilterCondition)
                                 values (@dataType, @filterCondition, @displayText, 
                                        @available, @keyValue, @displayOrder, @sqlFilterCondition)";

        #region SqlScript_Initializers
        /// <summary>
        /// Passes the name MapDefaultFilters and its creation script to
        /// SchemaInitHelper.check_create_table. The name passed and the name inside the script must
        /// stay the same.
        /// </summary>
        public static void Initialize_DefaultFiltersSchema()
        {
            // Id is an identity starting at 1 and stepping by 1, and it forms the clustered
            // primary key. Available defaults to 1 when an insert omits it. MeasureMetaDataId and
            // FilterMetaDataId are required, while fk_MetadataFilterId and FilterValue (up to 4000
            // characters) may be null. No foreign key is declared, so the database does not check
            // that fk_MetadataFilterId exists. SQL Server constraint names are unique within a
            // schema, so another dbo object already named PK_Id makes this CREATE fail.
            string tableCreationScript = @"SET ANSI_NULLS ON
                                            CREATE TABLE [dbo].[MapDefaultFilters](
                                                [Id] [int] IDENTITY(1,1) NOT NULL,
                                                [MeasureMetaDataId] [int] NOT NULL,
                                                [Available] [bit] DEFAULT (1),
                                                [fk_MetadataFilterId] [int],
                                                [FilterMetaDataId] [int] NOT NULL,
                                                [FilterValue] [nvarchar](4000),
                                                CONSTRAINT [PK_Id] PRIMARY KEY CLUSTERED 	
                                                 (	
 	                                                [Id] ASC	
                                                 )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]	
                                                 ) ON [PRIMARY]	";

            // The script is handed over as text and nothing is returned. Whatever
            // check_create_table does when the table already exists decides whether calling
            // Initialize_DefaultFiltersSchema twice is harmless.
            SchemaInitHelper.check_create_table("MapDefaultFilters", tableCreationScript);
        }

        #region CategoryHierchy

        /// <summary>
        /// Registers a closure list under mkey in the shared static MetadataClosureMap. Only the
        /// first registration for a key is kept. A later call with the same key is ignored without
        /// any signal, even if its list differs, so replacing a list requires changing this method.
        /// The list object is stored as given, so later changes to it by the caller are seen by
        /// GetClosureListForMetadata.
        /// </summary>
        public static void AddToClosureMap(int mkey , List<DTO_MetaData> clist)
        {
            // The ContainsKey check guards Add against a key that is already present. For a
            // standard Dictionary, Add would throw on a duplicate key.
            if(!MetadataClosureMap.ContainsKey(mkey))
            {
                MetadataClosureMap.Add(mkey, clist);
            }            
        }

        /// <summary>
        /// Looks up the closure list registered for mkey through AddToClosureMap. For a key that
        /// was never registered, it returns whatever TryGetValue leaves in val, which for a
        /// Dictionary is null. Callers must therefore handle null before using the list.
        /// </summary>
        public static List<DTO_MetaData> GetClosureListForMetadata(int mkey)
        {            
            // The bool result of TryGetValue is discarded, so a missing key and a key registered
            // with a null list both reach the return the same way.
            MetadataClosureMap.TryGetValue(mkey, out List<DTO_MetaData> val);
            return val;                       
        }

        #endregion
        #endregion
    }
}
