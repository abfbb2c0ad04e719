using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The schema that the platform creates at start, and the row and database checks its callers make.
    /// </summary>
    public class SchemaInitDAL : BaseDAL
    {
        public static bool check_row_exist(string tableName, string columnName, string value)
        {
            return SchemaInitHelper.check_row_exist(tableName, columnName, value);
        }

        public static bool check_row_combo_exist(string tableName, string firstColumnName, string firstValue, string secondColumnName, string secondValue)
        {
            return Query<int>("SELECT COUNT(*) FROM [" + tableName.Replace("]", "]]") + "] WHERE [" + firstColumnName.Replace("]", "]]") + "] = @firstValue AND ["
                    + secondColumnName.Replace("]", "]]") + "] = @secondValue",
                new Dictionary<string, object> { { "firstValue", firstValue }, { "secondValue", secondValue } }).Single() > 0;
        }

        public static bool check_database_exists(string databaseName)
        {
            return Query<int>("SELECT COUNT(*) FROM sys.databases WHERE name = @databaseName",
                new Dictionary<string, object> { { "databaseName", databaseName } }).Single() > 0;
        }

        public static bool check_table_exist_in_DB(string databaseName, string tableName)
        {
            return Query<int>("SELECT COUNT(*) FROM [" + databaseName.Replace("]", "]]") + "].INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName",
                new Dictionary<string, object> { { "tableName", tableName } }).Single() > 0;
        }

        /// <summary>
        /// The id of the drill-through set of a system type; 0 when there is none.
        /// </summary>
        public static int check_Id_DrillThruSet(string hlSysType)
        {
            return Query<int>("SELECT [Id] FROM [MetaDataDrillThruSet] WHERE [HLSysType] = @hlSysType",
                new Dictionary<string, object> { { "hlSysType", hlSysType } }).FirstOrDefault();
        }

        public static int check_maxId_DrillThruSet()
        {
            return Query<int>("SELECT ISNULL(MAX([Id]), 0) FROM [MetaDataDrillThruSet]").Single();
        }

        /// <summary>
        /// Creates, where they don't exist, the metadata tables and views that the metadata and report SQL reads.
        /// </summary>
        public static void Initialize_MetaDataAndSupportingTablesSchema()
        {
            SchemaInitHelper.check_create_table("MetaDataTable", @"CREATE TABLE [MetaDataTable] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [TableName] NVARCHAR(128) NOT NULL,
                [PrimaryKeyName] NVARCHAR(128) NULL,
                [AliasName] NVARCHAR(128) NULL,
                [TableType] NVARCHAR(64) NULL,
                [fk_FactGroup] INT NULL DEFAULT (-1))");

            SchemaInitHelper.check_create_table("MetaDataTableRelation", @"CREATE TABLE [MetaDataTableRelation] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [TableName] NVARCHAR(128) NULL,
                [RelatedTableName] NVARCHAR(128) NULL,
                [FK_Name] NVARCHAR(128) NULL,
                [fk_TableName] INT NULL DEFAULT (-1),
                [fk_RelatedTableName] INT NULL DEFAULT (-1))");

            SchemaInitHelper.check_create_table("MetaDataField", @"CREATE TABLE [MetaDataField] (
                [_idkey] INT IDENTITY(1,1) PRIMARY KEY,
                [FieldKey] INT NOT NULL,
                [ColumnName] NVARCHAR(128) NULL,
                [TableName] NVARCHAR(128) NULL,
                [AliasName] NVARCHAR(128) NULL,
                [SqlFilter] NVARCHAR(MAX) NULL,
                [SqlFieldName] NVARCHAR(256) NULL,
                [FactTableName] NVARCHAR(128) NULL,
                [FactTableJoinKey] NVARCHAR(128) NULL,
                [FactGroupName] NVARCHAR(128) NULL,
                [DrillThruDefault] CHAR(1) NULL,
                [DrillThruType] NVARCHAR(128) NULL,
                [DimensionTableJoinKey] NVARCHAR(128) NULL,
                [SortColumnName] NVARCHAR(128) NULL,
                [Get_filterfromFact] BIT NULL,
                [Fact_Filter] NVARCHAR(MAX) NULL,
                [fk_DrillThruTypeId] INT NULL,
                [fk_FactGroupId] INT NULL,
                [fk_FactTable] INT NULL DEFAULT (-1),
                [fk_TableName] INT NULL DEFAULT (-1),
                [IsFactColNonNullable] BIT NOT NULL DEFAULT (0),
                [DeletedOn] DATETIME NULL)");

            SchemaInitHelper.check_create_table("MetaDataPaletteConfiguration", @"CREATE TABLE [MetaDataPaletteConfiguration] (
                [_internalkey] INT IDENTITY(1,1) PRIMARY KEY,
                [FieldKey] INT NOT NULL,
                [CategoryName] NVARCHAR(128) NULL,
                [FieldName] NVARCHAR(256) NULL,
                [FieldDesc] NVARCHAR(1024) NULL,
                [DataType] NVARCHAR(64) NULL,
                [DisplayInPalette] CHAR(1) NOT NULL DEFAULT ('N'),
                [Available] BIT NOT NULL DEFAULT (1),
                [Filterable] CHAR(1) NULL,
                [Measurable] CHAR(1) NULL,
                [FunctionName] NVARCHAR(MAX) NULL,
                [FunctionNameText] NVARCHAR(MAX) NULL,
                [CategoryDisplayOrder] INT NULL,
                [FieldDisplayOrder] INT NULL,
                [ShowInUserSettings] CHAR(1) NOT NULL DEFAULT ('N'),
                [ShowUserSettingsFilter] CHAR(1) NOT NULL DEFAULT ('N'),
                [ShowInManagerUserSettings] CHAR(1) NOT NULL DEFAULT ('N'),
                [AddNewVUDefault] CHAR(1) NOT NULL DEFAULT ('N'),
                [ScaleId] SMALLINT NULL,
                [RankOrganizer] INT NULL,
                [Cardinality] INT NOT NULL DEFAULT (-1),
                [DisplayRows] INT NOT NULL DEFAULT (50),
                [IsPii] BIT NOT NULL DEFAULT (0),
                [isClosureSetParent] BIT NOT NULL DEFAULT (0),
                [fk_CategoryId] INT NULL,
                [DeletedOn] DATETIME NULL)");

            SchemaInitHelper.check_create_table("MetaDataBin", @"CREATE TABLE [MetaDataBin] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(128) NULL,
                [Description] NVARCHAR(1024) NULL,
                [DataType] NVARCHAR(64) NULL,
                [SqlDataType] NVARCHAR(64) NULL,
                [SqlColumn] NVARCHAR(MAX) NULL,
                [SqlColumnText] NVARCHAR(MAX) NULL,
                [SqlGroupNumber] NVARCHAR(MAX) NULL,
                [DefaultBin] BIT NOT NULL DEFAULT (0),
                [BinType] NVARCHAR(64) NULL,
                [SortOrder] NVARCHAR(64) NULL,
                [CanDrillThru] CHAR(1) NULL)");

            SchemaInitHelper.check_create_table("MetaDataBinMap", @"CREATE TABLE [MetaDataBinMap] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [MetaDataId] INT NOT NULL,
                [MetaDataBinId] INT NOT NULL)");

            SchemaInitHelper.check_create_table("MetaDataBinDetail", @"CREATE TABLE [MetaDataBinDetail] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [MetaDataBinId] INT NOT NULL,
                [GroupNumber] INT NOT NULL,
                [DisplayText] NVARCHAR(256) NULL,
                [SqlFilter] NVARCHAR(MAX) NULL,
                [CanDrillThru] CHAR(1) NULL)");

            // a set's id is given by its maker (the next after the highest), not by the database
            SchemaInitHelper.check_create_table("MetaDataDrillThruSet", @"CREATE TABLE [MetaDataDrillThruSet] (
                [Id] INT NOT NULL PRIMARY KEY,
                [Name] NVARCHAR(256) NULL,
                [HLSysType] NVARCHAR(128) NULL,
                [FactGroupName] NVARCHAR(128) NULL,
                [DrillThruType] NVARCHAR(128) NULL,
                [FromTableQuery] NVARCHAR(MAX) NULL,
                [isDefault] TINYINT NULL,
                [RenderMode] TINYINT NULL,
                [AdditionalButtons] NVARCHAR(1024) NULL,
                [IsSearchAllowed] BIT NULL,
                [IsColumnSearchAllowed] BIT NOT NULL DEFAULT (1),
                [Visible] BIT NOT NULL DEFAULT (1),
                [fk_FactTable] INT NULL DEFAULT (-1),
                [fk_DrillThruType] INT NULL,
                [SortColumns] NVARCHAR(1024) NULL,
                [DefaultAliasName] NVARCHAR(128) NULL,
                [CreatedOn] DATETIME NULL,
                [LastUpdatedOn] DATETIME NULL,
                [DeletedOn] DATETIME NULL)");

            SchemaInitHelper.check_create_table("MetaDataDrillThruSetColumn", @"CREATE TABLE [MetaDataDrillThruSetColumn] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [MetaDataDrillThruSetId] INT NOT NULL,
                [MetaDataId] INT NULL,
                [FieldName] NVARCHAR(256) NULL,
                [ColumnName] NVARCHAR(128) NULL,
                [TableName] NVARCHAR(128) NULL,
                [fk_TableName] INT NULL DEFAULT (-1),
                [DataType] NVARCHAR(64) NULL,
                [DisplayOrder] INT NULL,
                [hideInDrillThru] BIT NULL,
                [EmptyColor] NVARCHAR(64) NULL,
                [DisplayFormat] NVARCHAR(256) NULL,
                [JavascriptTarget] NVARCHAR(128) NULL,
                [JavascriptTargetParams] NVARCHAR(128) NULL,
                [APIContext] NVARCHAR(128) NULL,
                [AllowedPrivileges] NVARCHAR(1024) NULL,
                [EncryptforMDSCId] INT NULL,
                [DisplayTruncateColumn] BIT NOT NULL DEFAULT (1),
                [IsSortable] BIT NOT NULL DEFAULT (0),
                [fk_ocvid] INT NOT NULL DEFAULT (-1),
                [storedProcedureToFetchTargetObject] NVARCHAR(128) NULL,
                [CreatedOn] DATETIME NULL,
                [LastUpdatedOn] DATETIME NULL,
                [DeletedOn] DATETIME NULL)");

            SchemaInitHelper.check_create_table("MetadataFilter", @"CREATE TABLE [MetadataFilter] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DataType] NVARCHAR(64) NULL,
                [FilterCondition] NVARCHAR(64) NULL,
                [DisplayText] NVARCHAR(256) NULL,
                [Available] BIT NOT NULL DEFAULT (1),
                [KeyValue] NVARCHAR(128) NULL,
                [DisplayOrder] INT NULL,
                [SqlFilterCondition] NVARCHAR(MAX) NULL,
                [HideInPalette] BIT NOT NULL DEFAULT (0))");
            SchemaInitHelper.check_create_table("Metadata", "CREATE VIEW [Metadata] AS SELECT [FieldKey], [CategoryName], [FieldName] FROM [MetaDataPaletteConfiguration]");
            // the text filters are kept under FreeText, and a text field reads them under its type, Text
            SchemaInitHelper.check_create_table("vwMetaDataFilter", @"CREATE VIEW [vwMetaDataFilter] AS
                SELECT [Id], [DataType], [FilterCondition], [DisplayText], [Available], [KeyValue], [DisplayOrder], [SqlFilterCondition], [HideInPalette]
                FROM [MetadataFilter]
                UNION ALL SELECT [Id], 'Text', [FilterCondition], [DisplayText], [Available], [KeyValue], [DisplayOrder], [SqlFilterCondition], [HideInPalette]
                FROM [MetadataFilter] WHERE [DataType] = 'FreeText'");

            SchemaInitHelper.check_create_table("MetaDataAggregate", @"CREATE TABLE [MetaDataAggregate] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [DataType] NVARCHAR(64) NOT NULL,
                [AggregateFunction] NVARCHAR(64) NOT NULL,
                [SQLAggregateFunction] NVARCHAR(256) NULL,
                [DefaultFunction] CHAR(1) NOT NULL DEFAULT ('N'),
                [AggregationType] NVARCHAR(64) NULL)");
            SchemaInitHelper.check_create_table("vwMetaDataAggregate", @"CREATE VIEW [vwMetaDataAggregate] AS
                SELECT [Id], [DataType], [AggregateFunction], [SQLAggregateFunction], [DefaultFunction], [AggregationType]
                FROM [MetaDataAggregate]");
            // the aggregates a measure of each data type offers, as SQL over its column; the first of each type is its default
            if (Query<int>("SELECT COUNT(*) FROM [MetaDataAggregate]").Single() == 0)
            {
                string[] numbers = { "Number", "Numeric", "Integer", "IntegerNumber", "Decimal", "DecimalNumber", "Double", "Currency", "Percentage" };
                string[] others = { "String", "Text", "VarChar", "Char", "BigText", "Date", "DateTime", "DateOnly", "Boolean" };
                var aggregates = numbers.SelectMany(type => new[] { (type, "Sum", "SUM"), (type, "Count", "COUNT"), (type, "Max", "MAX"), (type, "Min", "MIN") })
                    .Concat(others.Select(type => (type, "Count", "COUNT")));
                foreach ((string type, string function, string sql) in aggregates)
                    Execute(@"INSERT INTO [MetaDataAggregate] ([DataType], [AggregateFunction], [SQLAggregateFunction], [DefaultFunction], [AggregationType])
                              VALUES (@type, @function, @sql, @isDefault, 'Simple')",
                        new Dictionary<string, object> { { "type", type }, { "function", function }, { "sql", sql + "([AliasName1].[ColumnName1])" },
                            { "isDefault", function == "Sum" || !numbers.Contains(type) ? "Y" : "N" } });
            }

            SchemaInitHelper.check_create_table("MetaDataMeasureSet", @"CREATE TABLE [MetaDataMeasureSet] (
                [MeasureSetKey] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(256) NOT NULL,
                [Description] NVARCHAR(1024) NULL,
                [Guid] UNIQUEIDENTIFIER NOT NULL DEFAULT (NEWID()),
                [CreatedOn] DATETIME NOT NULL DEFAULT (GETDATE()),
                [Available] BIT NOT NULL DEFAULT (1))");
        }
    
        /// <summary>
        /// Adds to the reference lists (fact groups, drill-through types, categories) the names that metadata uses
        /// but the lists lack, as the lists' tables do when they are created.
        /// </summary>
        public static void migrate_data()
        {
            Execute(@"INSERT INTO [MetaDataFactGroup] ([FactGroupName])
                      SELECT DISTINCT [FactGroupName] FROM [MetaDataField] WHERE [FactGroupName] IS NOT NULL AND [FactGroupName] NOT IN (SELECT [FactGroupName] FROM [MetaDataFactGroup])");
            Execute(@"INSERT INTO [MetaDataDrillThruType] ([DrillThruType])
                      SELECT DISTINCT [DrillThruType] FROM [MetaDataDrillThruSet] WHERE [DrillThruType] IS NOT NULL AND [DrillThruType] NOT IN (SELECT [DrillThruType] FROM [MetaDataDrillThruType])");
            Execute(@"INSERT INTO [MetaDataCategory] ([Category])
                      SELECT DISTINCT [CategoryName] FROM [MetaDataPaletteConfiguration] WHERE [CategoryName] IS NOT NULL AND [CategoryName] NOT IN (SELECT [Category] FROM [MetaDataCategory])");
        }

        /// <summary>
        /// Records the platform's own tables that its metadata reads (the users and their statuses) as metadata tables.
        /// </summary>
        public static void InitPlatformMetadata()
        {
            AddMetadataTables(("Users", "Id", "usr", "Dimension"), ("dim_UserStatus", "_key", "dus", "Dimension"));
        }

        /// <summary>
        /// Records a module's own tables (name, primary key, alias, Fact or Dimension) as metadata tables where they are missing,
        /// and, when it adds a fact table, points the metadata's fk_ columns at them.
        /// </summary>
        public static void AddMetadataTables(params (string Table, string PrimaryKey, string Alias, string Type)[] tables)
        {
            bool factAdded = false;
            foreach (var (table, primaryKey, alias, type) in tables)
                factAdded |= SchemaInitHelper.check_insert_row_exist("MetaDataTable", "TableName", table,
                    "INSERT INTO [MetaDataTable] ([TableName], [PrimaryKeyName], [AliasName], [TableType]) VALUES (@table, @primaryKey, @alias, @type)",
                    new Dictionary<string, object> { { "table", table }, { "primaryKey", primaryKey }, { "alias", alias }, { "type", type } }) && type == "Fact";
            if (factAdded)
                UpdateMetaDataFKs();
        }

        /// <summary>
        /// Makes, in one transaction, the lowest set of each drill-through type the default where the type has none.
        /// </summary>
        public static void initialize_metadatadrillthruMetaData(System.Transactions.TransactionOptions transactionOptions)
        {
            using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, transactionOptions))
            {
                Execute(@"UPDATE [MetaDataDrillThruSet] SET [isDefault] = 1
                          WHERE [DeletedOn] IS NULL AND [Id] IN (SELECT MIN(s.[Id]) FROM [MetaDataDrillThruSet] s WHERE s.[DeletedOn] IS NULL GROUP BY s.[DrillThruType]
                                                                 HAVING MAX(ISNULL(s.[isDefault], 0)) = 0)");
                scope.Complete();
            }
        }

        /// <summary>
        /// Points the metadata rows' fk_ columns at the rows that their names name (-1 where there is none).
        /// </summary>
        public static void UpdateMetaDataFKs()
        {
            Execute(@"UPDATE [MetaDataField] SET
                        [fk_TableName] = ISNULL((SELECT MIN(t.[Id]) FROM [MetaDataTable] t WHERE t.[TableName] = [MetaDataField].[TableName]), -1),
                        [fk_FactTable] = ISNULL((SELECT MIN(t.[Id]) FROM [MetaDataTable] t WHERE t.[TableName] = [MetaDataField].[FactTableName]), -1),
                        [fk_FactGroupId] = ISNULL((SELECT MIN(g.[_key]) FROM [MetaDataFactGroup] g WHERE g.[FactGroupName] = [MetaDataField].[FactGroupName]), -1),
                        [fk_DrillThruTypeId] = ISNULL((SELECT MIN(d.[_key]) FROM [MetaDataDrillThruType] d WHERE d.[DrillThruType] = [MetaDataField].[DrillThruType]), -1)");
            Execute(@"UPDATE [MetaDataTableRelation] SET
                        [fk_TableName] = ISNULL((SELECT MIN(t.[Id]) FROM [MetaDataTable] t WHERE t.[TableName] = [MetaDataTableRelation].[TableName]), -1),
                        [fk_RelatedTableName] = ISNULL((SELECT MIN(t.[Id]) FROM [MetaDataTable] t WHERE t.[TableName] = [MetaDataTableRelation].[RelatedTableName]), -1)");
            Execute(@"UPDATE [MetaDataDrillThruSet] SET
                        [fk_DrillThruType] = ISNULL((SELECT MIN(d.[_key]) FROM [MetaDataDrillThruType] d WHERE d.[DrillThruType] = [MetaDataDrillThruSet].[DrillThruType]), -1),
                        [fk_FactTable] = ISNULL((SELECT MIN(t.[Id]) FROM [MetaDataTable] t WHERE t.[TableName] = [MetaDataDrillThruSet].[FromTableQuery]), -1)");
            Execute(@"UPDATE [MetaDataDrillThruSetColumn] SET
                        [fk_TableName] = ISNULL((SELECT MIN(t.[Id]) FROM [MetaDataTable] t WHERE t.[TableName] = [MetaDataDrillThruSetColumn].[TableName]), -1)");
            // a fact table's fact group is that of the fields it is the fact table of
            Execute(@"UPDATE [MetaDataTable] SET
                        [fk_FactGroup] = ISNULL((SELECT MIN(f.[fk_FactGroupId]) FROM [MetaDataField] f WHERE f.[fk_FactTable] = [MetaDataTable].[Id] AND f.[fk_FactGroupId] > 0), -1)");
        }

        /// <summary>
        /// The tables that the maintenance clean-up keeps short (HLTableCleanup: a table, its date column, and how many days of rows
        /// to keep), with the activity log in it.
        /// </summary>
        public static void CreateHLTableCleanup()
        {
            SchemaInitHelper.check_create_table("HLTableCleanup", @"CREATE TABLE [HLTableCleanup] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [TableName] NVARCHAR(256) NOT NULL,
                [DateColumnName] NVARCHAR(256) NOT NULL,
                [RetentionDays] INT NOT NULL,
                [Available] BIT NOT NULL DEFAULT (1))");
            Execute(@"INSERT INTO [HLTableCleanup] ([TableName], [DateColumnName], [RetentionDays])
                      SELECT 'Activity', 'AuditedOn', 180 WHERE NOT EXISTS (SELECT 1 FROM [HLTableCleanup] WHERE [TableName] = 'Activity')");
        }

        /// <summary>
        /// Deletes, from each table of HLTableCleanup that exists, the rows older than its days to keep; the rows deleted.
        /// </summary>
        public static int ExecuteAllTableCleanup()
        {
            int deleted = 0;
            foreach (System.Data.DataRow row in Query("SELECT [TableName], [DateColumnName], [RetentionDays] FROM [HLTableCleanup] WHERE [Available] = 1").Tables[0].Rows)
            {
                string table = (string)row["TableName"];
                if (SchemaInitHelper.check_table_exist(table))
                    deleted += Execute("DELETE FROM [" + table + "] WHERE [" + (string)row["DateColumnName"] + "] < @cutoff",
                        new Dictionary<string, object> { { "cutoff", DateTime.Now.AddDays(-Convert.ToInt32(row["RetentionDays"])) } }, 3600);
            }
            return deleted;
        }

        /// <summary>
        /// The database's tables (names in lower case), for the sanity check to compare the metadata with.
        /// </summary>
        public static List<ValtaTo.DataTransferObjects.DTO_DatabaseTable> SanityCheck()
        {
            return Query<ValtaTo.DataTransferObjects.DTO_DatabaseTable>("SELECT LOWER(TABLE_NAME) AS TableName, '' AS DatabaseName FROM INFORMATION_SCHEMA.TABLES");
        }

        /// <summary>
        /// Joins the auto-test measure on the runs' report mappings to its runs (RunDetail by fk_runId).
        /// </summary>
        public static int Update_AutoTestRunSchema(int fieldKey)
        {
            return Execute("UPDATE [MetaDataField] SET [FactTableName] = 'RunDetail', [FactTableJoinKey] = 'fk_runId' WHERE [FieldKey] = @fieldKey",
                new Dictionary<string, object> { { "fieldKey", fieldKey } });
        }

        /// <summary>
        /// Records in Help_Server_Configuration (one row) whether this server runs Ask For Help, for the shared help schema to read.
        /// </summary>
        public static void UpdateAFHConfiguration(bool afhEnabled)
        {
            SchemaInitHelper.check_create_table("Help_Server_Configuration", @"CREATE TABLE [Help_Server_Configuration] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [AFHEnabled] BIT NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            var parameters = new Dictionary<string, object> { { "enabled", afhEnabled }, { "now", DateTime.Now } };
            if (Execute("UPDATE [Help_Server_Configuration] SET [AFHEnabled] = @enabled, [LastUpdatedOn] = @now", parameters) == 0)
                Execute("INSERT INTO [Help_Server_Configuration] ([AFHEnabled], [LastUpdatedOn]) VALUES (@enabled, @now)", parameters);
        }

        /// <summary>
        /// The targets that measures of visual units are held to (Target), and which target a user set for a measure (UserVisualUnitTarget).
        /// </summary>
        public static void Initialize_TargetsSchema()
        {
            SchemaInitHelper.check_create_table("Target", @"CREATE TABLE [Target] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [TargetInputType] INT NOT NULL DEFAULT (0),
                [TargetType] INT NOT NULL DEFAULT (0),
                [TargetValue] FLOAT NOT NULL DEFAULT (0),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("UserVisualUnitTarget", @"CREATE TABLE [UserVisualUnitTarget] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [VisualUnitId] INT NOT NULL,
                [MetaDataId] INT NOT NULL,
                [AggregateFunction] NVARCHAR(64) NULL,
                [SubVisualUnitId] INT NOT NULL DEFAULT (-1),
                [TargetId] INT NOT NULL)");
        }
}
}
