/*
 * Brings the metadata schema up to date and reads metadata rows back out. The private static
 * routines send DDL and data-fixing SQL through SchemaInitHelper, pairing each ALTER or CREATE
 * text with the table and column it concerns. They then run backfill UPDATEs that read the columns
 * just added, so the order of statements inside each routine matters. Some backfills sit inside
 * check_column_exist guards and run only on the call that adds the column; others run on every
 * call. The public methods pass named parameters to the Execute and Query helpers, mark rows
 * deleted through DeletedOn instead of removing them, and build the per-table metadata query by
 * appending filters to a shared SQL string.
 */
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8604 // Possible null reference argument.
#pragma warning disable IDE1006

using Microsoft.Data.SqlClient;
using ValtaTo.Utilities;
using ValtaTo.DataTransferObjects;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL:BaseDAL
    {
        /// <summary>
        /// Extends the drill-through tables and creates the OCV tables, one column at a time. Each
        /// ALTER text is handed to check_add_column together with the table and column name it
        /// adds, so the name arguments must stay in step with the SQL text whenever a column is
        /// renamed.
        /// </summary>
        private static void UpdateMetadataDrillThruTables()
        {
            // Reused for every statement in turn, so each assignment must come directly before the
            // call that consumes it.
            string sqlStatement;

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD APIContext VARCHAR(128);";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "APIContext", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD JavascriptTarget VARCHAR(128);";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "JavascriptTarget", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD JavascriptTargetParams VARCHAR(128);";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "JavascriptTargetParams", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD DisplayFormat VARCHAR(256);";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "DisplayFormat", sqlStatement);
            // RenderMode is a tinyint, so any value stored there must fall in 0 to 255.
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD RenderMode tinyint;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "RenderMode", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD AdditionalButtons varchar(1024);";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "AdditionalButtons", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD IsSearchAllowed bit;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "IsSearchAllowed", sqlStatement);
            // The column is declared NOT NULL with a default of 1, so rows that already exist are
            // filled with 1 when it is added.
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD isColumnSearchAllowed bit NOT NULL DEFAULT((1));";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "IsColumnSearchAllowed", sqlStatement);
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD EncryptforMDSCId int;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "EncryptforMDSCId", sqlStatement);
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD Visible bit not null default 1;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "Visible", sqlStatement);
            // This UPDATE and the next one are not guarded and run on every call. After the first
            // one, no row is left with a NULL IsColumnSearchAllowed.
            sqlStatement = @" Update MetaDataDrillThruSet set IsColumnSearchAllowed = 1
                    where IsColumnSearchAllowed is NULL";
            SchemaInitHelper.runsql(sqlStatement);
            // This statement runs after IsColumnSearchAllowed is filled, and it resets
            // IsSearchAllowed to 0 on every row that allows column search. Any IsSearchAllowed = 1
            // stored on such a row is therefore cleared again each time this routine runs.
            sqlStatement = @" Update MetaDataDrillThruSet set IsSearchAllowed = 0
                    where IsColumnSearchAllowed=1";
            SchemaInitHelper.runsql(sqlStatement);
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD AllowedPrivileges varchar(1024);";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "AllowedPrivileges", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD DisplayTruncateColumn bit not null default 1;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "DisplayTruncateColumn", sqlStatement);
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSet]
                                      ADD DeletedOn datetime null;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "DeletedOn", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD DeletedOn datetime null;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "DeletedOn", sqlStatement);

            // A fk_ocvid of -1 is the value given to existing and new column rows that do not name
            // one.
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD fk_ocvid int not null default -1;";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "fk_ocvid", sqlStatement);

            // The CREATE text already lists StoredProcParams through Pattern. The ALTERs after it
            // add the same columns with the same types, so a table made by either path ends up
            // with the same column set.
            string createDLL = @"
                                        CREATE TABLE [dbo].[OCVSettings](
	                                        [Id] [int] IDENTITY(1,1) NOT NULL,
	                                        [Name] [nvarchar](100) NOT NULL,
	                                        [Description] [nvarchar](2048) NULL,
	                                        [StoredProcedure] [varchar](50) NULL,
	                                        [AllowedPrivileges] [varchar](1024) NULL,
                                            [StoredProcParams] [varchar](128) NULL,
                                            [IsSearchable] [bit] NOT NULL DEFAULT 0,
                                            [MenuDisplayOrder] [int] NOT NULL Default -1,
                                            [ValidationMessage] [nvarchar](1024) NULL,
                                            [Hint] [nvarchar](1024) NULL,
                                            [Label] [nvarchar](100) NULL,
                                            [Pattern] [nvarchar](512) NULL,
                                         CONSTRAINT [PK_OCVSettings] PRIMARY KEY CLUSTERED 
                                        (
	                                        [Id] ASC
                                        )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                        ) ON [PRIMARY];";
            SchemaInitHelper.check_create_table("OCVSettings", createDLL);

            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                                      ADD StoredProcParams varchar(128) null;";
            SchemaInitHelper.check_add_column("OCVSettings", "StoredProcParams", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                                      ADD IsSearchable bit not null default 0;";
            SchemaInitHelper.check_add_column("OCVSettings", "IsSearchable", sqlStatement);

            // MenuDisplayOrder defaults to -1 here and in the CREATE text, so both paths give
            // older rows the same value.
            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                                      ADD MenuDisplayOrder [int] NOT NULL Default -1;";
            SchemaInitHelper.check_add_column("OCVSettings", "MenuDisplayOrder", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                          ADD ValidationMessage nvarchar(1024) NULL;";
            SchemaInitHelper.check_add_column("OCVSettings", "ValidationMessage", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                  ADD Hint nvarchar(1024) NULL;";
            SchemaInitHelper.check_add_column("OCVSettings", "Hint", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                  ADD Label nvarchar(100) NULL;";
            SchemaInitHelper.check_add_column("OCVSettings", "Label", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[OCVSettings]
                  ADD Pattern nvarchar(512) NULL;";
            SchemaInitHelper.check_add_column("OCVSettings", "Pattern", sqlStatement);

            // The clustered key is (OCVType, id) and the unique key is (OCVType, ProcName). A
            // given ProcName can appear once per OCVType, and inserting a second row with the same
            // pair fails.
            string ddl = @" CREATE TABLE [dbo].[OCVDisplayConfig] (
	                                     [id] [int] IDENTITY(1, 1) NOT NULL
	                                    ,[fk_ocvid] [int] DEFAULT((-1)) NOT NULL
	                                    ,[OCVType] [varchar](20) NOT NULL
	                                    ,[SectionDisplayOrder] [int] NOT NULL
	                                    ,[SectionName] [varchar](100) NOT NULL
	                                    ,[ProcName] [varchar](125) NOT NULL
	                                    ,[ProcPars] [varchar](250) NULL
	                                    ,[Available] [bit] DEFAULT((1)) NOT NULL
                                        ,[FixedSection] [bit] DEFAULT((0)) NOT NULL
	                                    ,[LastUpdated] [datetime] DEFAULT(getdate()) NULL
	                                    ,[Comments] [varchar](200) NULL CONSTRAINT [PK_OCVDisplayConfig] PRIMARY KEY CLUSTERED (
	                                    	[OCVType] ASC
	                                    	,[id] ASC
	                                    	) WITH (FILLFACTOR = 95) ON [PRIMARY]
	                                    ,CONSTRAINT [UQ_OCVDisplayConfig] UNIQUE NONCLUSTERED (
	                                    	[OCVType] ASC
	                                    	,[ProcName] ASC
	                                    	) WITH (FILLFACTOR = 95) ON [PRIMARY]
	                                    ) ON [PRIMARY];";

            SchemaInitHelper.check_create_table("OCVDisplayConfig", ddl);

            // FixedSection and fk_ocvid are also in the CREATE text above. Their defaults of 0 and
            // -1 match it, so an older table gets the same values on its existing rows.
            sqlStatement = @"ALTER TABLE [dbo].[OCVDisplayConfig]
                                      ADD FixedSection [bit] DEFAULT((0)) NOT NULL;";
            SchemaInitHelper.check_add_column("OCVDisplayConfig", "FixedSection", sqlStatement);

            sqlStatement = @"ALTER TABLE [dbo].[OCVDisplayConfig]
                                      ADD fk_ocvid [int] DEFAULT((-1)) NOT NULL;";
            SchemaInitHelper.check_add_column("OCVDisplayConfig", "fk_ocvid", sqlStatement);
            // IsSortable is NOT NULL with a default of 0, so existing drill-through columns start
            // out as not sortable.
            sqlStatement = @"ALTER TABLE [dbo].[MetaDataDrillThruSetColumn]
                                      ADD IsSortable  [bit] NOT NULL DEFAULT((0));";
            SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "IsSortable", sqlStatement);
        }

        /// <summary>
        /// Reshapes the palette configuration, field, table and relation tables, then corrects
        /// data. Statements that fill a column come after the statement that adds it.
        /// </summary>
        private static void UpdateMetadataTables()
        {
            string sqlStatement;
            // FieldType is dropped before anything else in this routine runs.
            sqlStatement = @"alter table MetaDataPaletteConfiguration drop column [FieldType]";
            SchemaInitHelper.check_Delete_column("MetaDataPaletteConfiguration", "FieldType", sqlStatement);

            // The guard makes the backfill below run only on the call that adds DisplayInPalette.
            // Later calls leave edited values alone.
            if(!SchemaInitHelper.check_column_exist("MetaDataPaletteConfiguration","DisplayInPalette"))
            {
                sqlStatement = @"alter table MetaDataPaletteConfiguration add DisplayInPalette char NOT NULL DEFAULT ('N')";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "DisplayInPalette", sqlStatement);

                // New rows default to 'N', and rows with Available = 1 are switched to 'Y'. For
                // example, a row with Available = 1 ends as 'Y' and one with Available = 0 stays
                // 'N'.
                sqlStatement = @"update MetaDataPaletteConfiguration set DisplayinPalette = 'Y' where Available = 1";
                SchemaInitHelper.runsql(sqlStatement);
            }

            if (!SchemaInitHelper.check_column_exist("MetaDataPaletteConfiguration", "DeletedOn"))
            {
                sqlStatement = @"alter table MetaDataPaletteConfiguration add [DeletedOn] [datetime] NULL";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "DeletedOn", sqlStatement);
            }

            // Adding an IDENTITY column gives every existing row a number counting up from 1.
            sqlStatement = @"ALTER TABLE MetaDataPaletteConfiguration ADD [_internalkey] [int] IDENTITY (1,1) NOT NULL";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "_internalkey", sqlStatement);

                sqlStatement = @"Alter table MetaDataPaletteConfiguration  Add Cardinality int not null default -1;";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "Cardinality", sqlStatement);

                sqlStatement = @"Alter table MetaDataPaletteConfiguration  Add DisplayRows int not null default 50;";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "DisplayRows", sqlStatement);

            sqlStatement = @"alter table MetaDataPaletteConfiguration add IsPii bit NOT NULL DEFAULT(0)";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "IsPii", sqlStatement);

                // ShowInManagerUserSettings must exist before the AppSettings-driven UPDATE
                // further down, which writes to it.
                sqlStatement = @"alter table MetaDataPaletteConfiguration add ShowInManagerUserSettings char NOT NULL DEFAULT('N')";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "ShowInManagerUserSettings", sqlStatement);

                sqlStatement = @"alter table MetaDataPaletteConfiguration add isClosureSetParent bit NOT NULL DEFAULT((0))";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "isClosureSetParent", sqlStatement);

                sqlStatement = @"alter table MetaDataField add IsFactColNonNullable bit NOT NULL DEFAULT(0)";
                SchemaInitHelper.check_add_column("MetaDataField", "IsFactColNonNullable", sqlStatement);

                sqlStatement = @"alter table MetaDataField add [DeletedOn] [datetime] NULL";
                SchemaInitHelper.check_add_column("MetaDataField", "DeletedOn", sqlStatement);

                // The fk_ columns added from here on default to -1. Rows inserted later without a
                // value get -1, not NULL.
                sqlStatement = @"Alter table MetaDataField  Add fk_FactTable int default((-1))";
                SchemaInitHelper.check_add_column("MetaDataField", "fk_FactTable", sqlStatement);

                sqlStatement = @"Alter table MetaDataDrillThruSet  Add fk_FactTable int default((-1))";
                SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "fk_FactTable", sqlStatement);

                sqlStatement = @"Alter table MetaDataTable  Add fk_FactGroup int default((-1))";
                SchemaInitHelper.check_add_column("MetaDataTable", "fk_FactGroup", sqlStatement);

                sqlStatement = @"Alter table MetaDataField Add fk_TableName int default((-1))";
                SchemaInitHelper.check_add_column("MetaDataField", "fk_TableName", sqlStatement);

                sqlStatement = @"Alter table MetaDataDrillThruSetColumn Add fk_TableName int default((-1))";
                SchemaInitHelper.check_add_column("MetaDataDrillThruSetColumn", "fk_TableName", sqlStatement);

                sqlStatement = @"Alter table MetadataTableRelation  Add fk_TableName int default((-1))";
                SchemaInitHelper.check_add_column("MetadataTableRelation", "fk_TableName", sqlStatement);

                sqlStatement = @"Alter table MetadataTableRelation  Add fk_RelatedTableName int default((-1))";
                SchemaInitHelper.check_add_column("MetadataTableRelation", "fk_RelatedTableName", sqlStatement);

                // The data corrections from here to the fk_CategoryId guard are not guarded, so
                // they are applied again on every run and overwrite manual edits to the same rows.
                sqlStatement = @"Update MetaDataPaletteConfiguration set Filterable = 'Y', Measurable = 'N' where FieldName = 'role name'";
                SchemaInitHelper.runsql(sqlStatement);

                sqlStatement = @"Update MetaDataField set FactTableName = 'Users' where TableName = 'Users' and ColumnName in ('Id','CreatedOn')";
                SchemaInitHelper.runsql(sqlStatement);

                // Sets the manager flag for field keys named by the StaffMetadata and
                // ManagerMetadata settings. The next statement runs after this one and sets
                // ShowInUserSettings back to 'Y' for the ManagerMetadata key only. If
                // ManagerMetadata is 12 and StaffMetadata is 7, field 12 ends as Y/Y/Y and field 7
                // as Y/N/Y for ShowInManagerUserSettings, ShowInUserSettings and
                // ShowUserSettingsFilter.
                sqlStatement = @"Update md set md.ShowInManagerUserSettings='Y',md.ShowInUserSettings='N',md.ShowUserSettingsFilter='Y' from MetaDataPaletteConfiguration md where FieldKey IN (select [value] from AppSettings where [Name] in ('StaffMetadata','ManagerMetadata'))";
                SchemaInitHelper.runsql(sqlStatement);

                sqlStatement = @"Update md set md.ShowInUserSettings='Y' from MetaDataPaletteConfiguration md where FieldKey IN (select [value] from AppSettings where [Name] in ('ManagerMetadata'))";
                SchemaInitHelper.runsql(sqlStatement);

            // The join below reads MetaDataCategory, so that table must already exist when this
            // routine adds the column. Matching is case-insensitive through LOWER, and rows whose
            // CategoryName has no match keep a NULL fk_CategoryId.
            if (!SchemaInitHelper.check_column_exist("MetaDataPaletteConfiguration", "fk_CategoryId"))
            {
                sqlStatement = @"alter table MetaDataPaletteConfiguration add [fk_CategoryId] [int] NULL";
                SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "fk_CategoryId", sqlStatement);
                sqlStatement = @"UPDATE MetaDataPaletteConfiguration
                                SET [fk_CategoryId] = MDC._key 
                                FROM MetaDataPaletteConfiguration MDP 
                                    INNER JOIN  [MetaDataCategory] MDC 
                                    ON LOWER(MDP.CategoryName) = LOWER(MDC.Category) ";
                SchemaInitHelper.runsql(sqlStatement);
            }

            // These two columns are added with no backfill. They stay NULL until something else
            // sets them.
            if (!SchemaInitHelper.check_column_exist("MetaDataField", "fk_DrillThruTypeId"))
            {
                sqlStatement = @"alter table MetaDataField add [fk_DrillThruTypeId] [int] NULL";
                SchemaInitHelper.check_add_column("MetaDataField", "fk_DrillThruTypeId", sqlStatement);
            }
            if (!SchemaInitHelper.check_column_exist("MetaDataDrillThruSet", "fk_DrillThruType"))
            {
                sqlStatement = @"alter table MetaDataDrillThruSet add [fk_DrillThruType] [int] NULL";
                SchemaInitHelper.check_add_column("MetaDataDrillThruSet", "fk_DrillThruType", sqlStatement);
            }
            // The fill below matches FactGroupName case-insensitively against MetaDataFactGroup.
            // It runs only on the call that adds the column, and fields with no match keep NULL.
            if (!SchemaInitHelper.check_column_exist("MetaDataField", "fk_FactGroupId"))
            {
                sqlStatement = @"alter table MetaDataField add [fk_FactGroupId] [int] NULL";
                SchemaInitHelper.check_add_column("MetaDataField", "fk_FactGroupId", sqlStatement);
                //Bulk update all the existing fk_FactGroupIds in Metadatafield
                sqlStatement = @"UPDATE MetaDataField
                            SET fk_FactGroupId = MDFT._key 
                            FROM MetaDataField MDF 
                            INNER JOIN  MetaDataFactGroup MDFT 
                                ON  LOWER(MDF.FactGroupName) = LOWER(MDFT.FactGroupName)  ";
                SchemaInitHelper.runsql(sqlStatement);
            }
        }

        /// <summary>
        /// Creates the fact group lookup table and copies into it each distinct non-null
        /// FactGroupName from MetaDataField that it does not already hold. Running it again inserts
        /// only new names.
        /// </summary>
        private static void CreateMetaDataFactGroupTable()
        {
            try
            {
                var createTableDDL = @"CREATE TABLE[dbo].[MetaDataFactGroup](
                             [_key][int] IDENTITY(1, 1) NOT NULL,
                             [FactGroupName] [varchar](128) NOT NULL,
                             [Available] [bit] NOT NULL DEFAULT (1)
                            )";
                SchemaInitHelper.check_create_table("MetaDataFactGroup", createTableDDL);


                 // FactGroupName in the lookup table is NOT NULL, which keeps the NOT IN test from
                 // returning no rows because of a NULL in the subquery.
                 var sqlStatement = @"INSERT INTO MetaDataFactGroup(FactGroupName)
                                SELECT DISTINCT FactGroupName FROM MetaDataField
                                WHERE FactGroupName IS NOT NULL 
		                            AND FactGroupName NOT IN
		                            (SELECT DISTINCT FactGroupName FROM MetaDataFactGroup)";
                SchemaInitHelper.runsql(sqlStatement);


            }
            catch (Exception e)
            {
                // The exception is passed to AppHandleError and not rethrown, so the caller goes
                // on to its next step even when creating the table or copying the rows fails.
                ErrorHandler.AppHandleError(e, "error creating MetaDataFactGroup table and inserting rows", "", "");
            }
        }
        /// <summary>
        /// Works like the fact group routine, with DrillThruType values from MetaDataField. The
        /// name filter makes repeat runs insert only values that are not already present.
        /// </summary>
        private static void CreateMetaDataDrillThruTypeTable()
        {
            try
            {
                var createTableDDL = @"CREATE TABLE[dbo].[MetaDataDrillThruType](
                             [_key][int] IDENTITY(1, 1) NOT NULL,
                             [DrillThruType] [varchar](128) NOT NULL,
                             [Available] [bit] NOT NULL DEFAULT (1)
                            )";
                SchemaInitHelper.check_create_table("MetaDataDrillThruType", createTableDDL);


                var sqlStatement = @"INSERT INTO MetaDataDrillThruType(DrillThruType)
                                SELECT DISTINCT DrillThruType FROM MetaDataField
                                WHERE DrillThruType IS NOT NULL 
		                            AND DrillThruType NOT IN
		                            (SELECT DISTINCT DrillThruType FROM MetaDataDrillThruType)";
                SchemaInitHelper.runsql(sqlStatement);


            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "error creating MetaDataFactGroup table and inserting rows", "", "");
            }
        }
        /// <summary>
        /// Creates MetaDataCategory, or rebuilds it when its column layout differs from the
        /// expected one, and then copies categories into it from the palette configuration.
        /// </summary>
        private static void CreateMetaDataCategoryTable()
        {
            try
            {
                bool recreated = false;
                string tableName = "MetaDataCategory";

                var createTableDDL = @"CREATE TABLE [dbo].[MetaDataCategory](
                [_key] [int] IDENTITY(1,1) NOT NULL,
                [Category] [varchar](128)  NOT NULL,
                [Available] [bit] NOT NULL DEFAULT(1),
                [DisplayOrder] [int] NOT NULL DEFAULT(5)
                )";

                // When check_create_table returns true, the live column list is compared with
                // targetDDL. GetTableStructure output has its CRLF line ends turned into ", ", so
                // four lines such as "_key int" through "DisplayOrder int", each ending in CRLF,
                // become exactly the target string, including its trailing comma and space. Any
                // other layout, even one extra column, causes a drop and recreate that loses every
                // existing row and _key value.
                if(SchemaInitHelper.check_create_table(tableName, createTableDDL))
                {
                    string targetDDL = "_key int, Category varchar, Available bit, DisplayOrder int, ";
                    string existingDDL = SchemaInitHelper.GetTableStructure(tableName).Replace("\r\n", ", ");
                    if(!existingDDL.Equals(targetDDL, StringComparison.OrdinalIgnoreCase))
                    {
                        SchemaInitHelper.DropTable(tableName);
                        SchemaInitHelper.runsql(createTableDDL);
                        recreated = true;
                    }
                    }
                // DISTINCT runs over name, Available and display order together. A category that
                // appears with two display orders gives two rows, because NOT IN only checks rows
                // that were present before this insert.
                var sqlStatement = @"INSERT INTO MetaDataCategory(Category, Available, DisplayOrder)
                SELECT DISTINCT CategoryName, Available, CategoryDisplayOrder 
                FROM MetaDataPaletteConfiguration
                WHERE CategoryName IS NOT NULL AND Available IS NOT NULL AND CategoryDisplayOrder IS NOT NULL
                AND CategoryName NOT IN (SELECT DISTINCT Category FROM MetaDataCategory)";
                
                SchemaInitHelper.runsql(sqlStatement);

                // After a rebuild the _key values are new, so fk_CategoryId in MetaData is
                // remapped by matching both display order and name. A row whose pair no longer
                // matches keeps its old, stale key.
                if(recreated == true)
                    {
                    string updStmt = @"UPDATE M
                    SET M.fk_CategoryId = C._key
                    FROM MetaData M
                    INNER JOIN MetaDataCategory C ON M.CategoryDisplayOrder = c.DisplayOrder and M.CategoryName = c.Category;";
                    SchemaInitHelper.runsql(updStmt);
                }


            }
            catch (Exception e)
            {
                ErrorHandler.AppHandleError(e, "error creating MetaDataCategory table and inserting rows", "", "");
            }
        }

        /// <summary>
        /// Soft-deletes a palette field by stamping DeletedOn with the server time; the row stays
        /// in the table. Returns true when at least one row changed, false for an unknown key. The
        /// WHERE clause does not check DeletedOn, so deleting a row again moves its timestamp and
        /// still returns true.
        /// </summary>
        public static bool DeleteMetaDataPaletteConfiguration(int fieldKey)
        {
            string sqlStatement = @"Update MetaDataPaletteConfiguration Set DeletedOn = GETDATE() 
                                                                                    WHERE FieldKey = @fieldKey ";
            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "fieldKey", fieldKey}
            };
            int nrows = Execute(sqlStatement, parms);
            return nrows > 0;


        }

        /// <summary>
        /// Runs the shared palette select with an empty parameter set and returns every row that
        /// query yields.
        /// </summary>
        public static List<DTO_MetaDataPaletteConfiguration> GetMetaDataPaletteConfigurations()
        {
            return Query<DTO_MetaDataPaletteConfiguration>(sqlSelectMetadataPaletteConfigurations, new Dictionary<string, object>());
        }


        /// <summary>
        /// Reads one palette field that has not been soft-deleted. Text columns are trimmed on both
        /// sides, and the flag and scale columns are read under the *String and ScaleIdSmallInt
        /// aliases, so the DTO must have properties with those names. Returns null when the key is
        /// missing or deleted, and the first row if more than one matches.
        /// </summary>
        public static DTO_MetaDataPaletteConfiguration GetMetaDataPaletteConfiguration(int fieldKey)
        {
            string strSQL = @"SELECT [_internalkey]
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
                              FROM  MetaDataPaletteConfiguration WHERE DeletedOn is null  AND FieldKey = @fieldKey ";
            Dictionary<string, object> parms = new Dictionary<string, object>()
            {
                { "fieldKey", fieldKey}
            };

            return Query<DTO_MetaDataPaletteConfiguration>(strSQL, parms).FirstOrDefault();

        }

        /// <summary>
        /// Builds the metadata query by appending AND clauses to sqlMetadataValues, so that base
        /// text must end in a WHERE condition. Each flag narrows the result. Passing both
        /// userSetting and userFilter asks for ShowInUserSettings to be both 'Y' and 'N', so the
        /// result is always empty.
        /// </summary>
        public static List<DTO_MetaData> GetMetaDataForTable(string? tableName = null, bool userSetting = false, bool userFilter = false)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();

            var strSQL = sqlMetadataValues;
            // A null tableName adds no table filter, so fields from every table are returned.
            if (tableName != null)
            {
                strSQL += " AND MF.TableName=@tableName";
                parms.Add("tableName", tableName);
            }
            if (userSetting)
            {
                // The ManagerMetadata setting, or -1 when it is absent, is turned into an int
                // before it is joined into the SQL, so only a number reaches the text. For
                // example, a setting of "12" appends " AND M.FieldKey<>12".
                strSQL += " AND ShowInUserSettings='Y' AND M.FieldKey<>" + Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("ManagerMetadata", "-1")).ToString();
            }
            if (userFilter)
            {
                strSQL += " AND ShowInUserSettings='N' AND showUserSettingsFilter='Y'";
            }
            // Applied in every case: rows marked 'Y' for manager settings, and rows where that
            // column is NULL, never come back from this method.
            strSQL += " AND ShowInManagerUserSettings='N'";

            var results = Query<DTO_MetaData>(strSQL, parms);
            return results;
        }
    }
}
