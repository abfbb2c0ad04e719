/*
 * Builds and upgrades the SQL Server tables and procedure behind the metadata layer at startup.
 * Initialize calls the setup steps in a fixed order, then handles the MetaDataTimeline table, its
 * eight seed rows and the TimelineDataFiller procedure. Initialize_MetaDataSchema in turn runs the
 * timeline, SSO map, palette and user preference steps. Nearly every CREATE or ALTER is either
 * handed to a SchemaInitHelper check or run only after an existence test. The timeline rows are
 * configuration that TimelineDataFiller reads on each call to decide which tables, columns and
 * joins to query.
 */
using System;
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.Data.SqlClient;

namespace Foundations.CommonPlatform.DataLayer
{
    public partial class MetaDataDAL : BaseDAL
    {
       /// <summary>
       /// Entry point for schema setup; the two string parameters are not read by any statement
       /// shown here.
       /// </summary>
       public static void Initialize(string moreinfo, string defaultDatabase)
        {

            // These five calls sit outside the try block, so an exception from any of them is not
            // caught here and the timeline steps below never run.
            CreateMetaDataFactGroupTable();
            CreateMetaDataDrillThruTypeTable();
            CreateMetaDataCategoryTable();
            // Initialize_MetaDataSchema already calls CreateMetadataTimelineTable, so the table,
            // seed and procedure steps below run a second time in one Initialize call; their
            // SchemaInitHelper checks are what stand between them and a second create.
            Initialize_MetaDataSchema(); 
            Initialize_DefaultFiltersSchema();


            try
            {
                string sql = "";
                #region "Create z_timeline table "
                // Each row maps one column of a source table to a chart entry; timeline_chart_type
                // selects the procedure section that reads it: Series for vital columns, Label for
                // events joined to a lookup table, Scatter for case arrival and discharge. The
                // join_* columns are only read for Label and Scatter rows.
                sql = @"CREATE TABLE [dbo].[MetaDataTimeline](
                        	[_id] [bigint] NOT NULL,
	                        [timeline_column] [nvarchar](48) NULL,
	                        [timeline_table] [nvarchar](48) NULL,
	                        [FriendlyName] [nvarchar](48) NULL,
	                        [join_table] [nvarchar](48) NULL,
	                        [join_key] [nvarchar](48) NULL,
	                        [timestamp_column] [nvarchar](16) NULL,
	                        [join_table_friendlyName] [nvarchar](48) NULL,
	                        [timeline_chart_type] [nvarchar](8) NULL)";

                SchemaInitHelper.check_create_table("MetaDataTimeline", sql);
            #endregion

            #region "insert default rows"
            // insertTimeline is the column-list prefix; each VALUES clause is appended to it and
            // all eight INSERTs are sent as one batch.
            string insertTimeline = @"INSERT [dbo].[MetaDataTimeline] ([_id], [timeline_column], [timeline_table], [FriendlyName], [join_table], [join_key], [timestamp_column], [join_table_friendlyName], [timeline_chart_type])";
                // Rows 1 to 3, 6 and 7 are Series rows on Exam_CQI timed by ts_start;
                // TimelineDataFiller joins their timeline_column values into a single SELECT list.
                sql = insertTimeline + @" VALUES (1, N'val_maxHR', N'Exam_CQI', N'HR', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (2, N'val_maxRR', N'Exam_CQI', N'RR', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (3, N'val_maxSpO2', N'Exam_CQI', N'SPO2', NULL, NULL, N'ts_start', NULL, N'Series');";
                // For this Label row the procedure joins fact_performedprocedures.fk_procedurename
                // to dim_procedurename._key and returns FriendlyName with _ts_when as the
                // timestamp.
                sql += insertTimeline + @" VALUES (4, N'fk_procedurename', N'fact_performedprocedures', N'Procedure', N'dim_procedurename', N'_key', N'_ts_when', N'FriendlyName', N'Label');";
                sql += insertTimeline + @" VALUES (5, N'fk_med_name', N'fact_meds', N'Meds', N'dim_medication', N'_key', N'ts_when', N'FriendlyName', N'Label')";
                sql += insertTimeline + @" VALUES (6, N'val_maxsystolic', N'Exam_CQI', N'BP Systolic', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (7, N'val_maxsystolic_maxdiastolic', N'Exam_CQI', N'BP Diastolic', NULL, NULL, N'ts_start', NULL, N'Series');";
                // The single Scatter row: fact_workflow.fk_case is joined to Exam_CQI.ExamKey, and
                // each case is labelled from Exam_CQI.anumber with ts_when giving arrival and
                // discharge.
                sql += insertTimeline + @" VALUES (8, N'fk_case', N'fact_workflow', N'Patient Workflow', N'Exam_CQI', N'ExamKey', N'ts_when', N'anumber', N'Scatter')";

                // The batch goes to the helper together with the table, the timeline_column column
                // and the first seed value, val_maxHR.
                SchemaInitHelper.check_insert_row_exist("MetaDataTimeline", "timeline_column", "val_maxHR", sql);

                #endregion

                #region "create z_TimelineData stored procedure"

                const string TimelineDataFiller = "TimelineDataFiller";
                // The procedure is created only when the check reports it missing, so edits to the
                // text below do not reach a database that already has it.
                bool exists = SchemaInitHelper.check_sub_procedure_exist(TimelineDataFiller);
                if (!exists)
                {
                    // The procedure returns several result sets in order: Series friendly names,
                    // then the vital rows or 'no Vitals!'; one set per Label table, each with an
                    // event name and timestamp, or a 'no ...' message; finally one row per case
                    // with a caseNumber, min timestamp as arrival and max as discharge. A
                    // @patientkey of zero or less is turned into NULL first. The time range is
                    // applied to the vitals query only, and only when both bounds are given;
                    // otherwise that query is sorted by ts_start instead.
                    sql = @"CREATE Procedure [dbo].[TimelineDataFiller] @patientkey int , @startTime varchar(48), @endTime varchar(48)
                            as
                            begin

	                            DECLARE @vitalcols AS NVARCHAR(MAX),
			                            @medtable AS NVARCHAR(MAX),
			                            @vitalTable  AS NVARCHAR(MAX),
			                            @query  AS NVARCHAR(MAX),
			                            @friendlyNames AS NVARCHAR(MAX)
	
	                        
	                            ---- ************* VITALS **************-----
		 
							    SELECT distinct @vitaltable=z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='Series'
							
							    IF (OBJECT_ID('dbo.'+@vitalTable) )  IS NOT NULL
							    BEGIN
	                        
								    set @patientkey = case when @patientkey <= 0 then null else @patientkey end
								    select @vitalcols = STUFF((SELECT ',' + tl.timeline_column from MetaDataTimeline tl where timeline_table=@vitalTable  FOR XML PATH('') ), 1, 1, '')

								    --select @eventcols = STUFF((SELECT ',' + tl.timeline_column from z_timeline tl where timeline_table='fact_meds' FOR XML PATH('')), 1, 1, '')      
	
								    set @friendlyNames =  'SELECT t1.FriendlyName as VitalNames from MetaDataTimeline t1 where timeline_table = ''**VITALTABLE**'''

								    SET @friendlyNames = REPLACE(@friendlyNames, '**VITALTABLE**', @vitalTable);

								    set @query = 'SELECT ' + @vitalcols + ',ec.ts_start as timestamp from '+@vitalTable+' AS ec where ec.fk_patient='+CAST(@patientkey as nvarchar(20))
								    +case when @startTime is not null AND @endTime is not null then ' AND ec.ts_start BETWEEN @startTime AND @endTime'
	
								    else ' Order by ts_start ASC' end
										
								    exec (@friendlyNames)
	
								    exec sp_executesql @query, N'@startTime varchar(48), @endTime varchar(48)', @startTime, @endTime;
								    IF @@ROWCOUNT=0
								    BEGIN
									    select 'no Vitals!'
								    END

							    END
							    ELSE
							    BEGIN
								    SELECT 'No VitalNames'
								    SELECT 'No Vital Data'
							    END

	                            ---- ********* MEDS and Procedures *********----

	                            DECLARE @sql nvarchar(max)
	                            DECLARE @table nvarchar(max)
	                            DECLARE @timestamp nvarchar(MAX)
	                            DECLARE @tableName nvarchar(MAX)
	                            DECLARE @timeline_key nvarchar(MAX)

	
	                            DECLARE Table_Cursor CURSOR LOCAL FOR 
	                            SELECT z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='label'
	
	                            OPEN Table_Cursor

	                            FETCH NEXT FROM Table_Cursor INTO
		                            @tableName

	                            WHILE @@FETCH_STATUS = 0
	                            BEGIN
		
		                            select @table = join_table from MetaDataTimeline where timeline_table = @tableName
				                
				                    IF (OBJECT_ID('dbo.'+@tableName) & OBJECT_ID('dbo.'+@table))  IS NOT NULL
				                    BEGIN
					                    select @timeline_key = z.timeline_column from MetaDataTimeline z where z.timeline_table = @tableName
					                    select distinct @timestamp = timestamp_column from MetaDataTimeline where timeline_table = @tableName

					                    SET @sql = 'select distinct FriendlyName ,**TIMESTAMP** as timestamp from **TABLE** jt,'+@tableName+' fm where fk_patient = '+CAST(@patientkey as nvarchar(20))+' AND fm.'+@timeline_key+'=jt._key order by **TIMESTAMP** ASC';
					                    SET @sql = REPLACE(@sql, '**TABLE**', @table);
					                    SET @sql = REPLACE(@sql, '**TIMESTAMP**', @timestamp);

					                    exec(@sql)
					                    IF @@ROWCOUNT=0
					                    BEGIN
						                    select 'no '+@table
					                    END
				
				                    END
				                    ELSE
				                    BEGIN
					                    select 'no '+@table+' or '+@tableName 
		                            END

		                            FETCH NEXT FROM Table_Cursor INTO
		                            @tableName

	                            END

	                        CLOSE Table_Cursor



	                        ---- ********* Patient Arrival and Discharge info. grouped by Case Number *********----

	                        DECLARE @ans nvarchar(max)
	                        DECLARE @join_table nvarchar(max)
	                        DECLARE @join_key nvarchar(max)
	                        DECLARE @friendlyName nvarchar(max)


	                        SELECT @table=z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='Scatter'

	
	                        select @join_table = z.join_table,@timeline_key = z.timeline_column, @join_key = z.join_key,@friendlyName = z.join_table_friendlyName
		                        ,@timestamp = timestamp_column from MetaDataTimeline z where timeline_table = @table
								
							IF (OBJECT_ID('dbo.'+@join_table) & OBJECT_ID('dbo.'+@table))  IS NOT NULL
							BEGIN

								SET @ans ='select ''*-''+RIGHT(t.cnumber, 6) as caseNumber, min(t.timestamp1) arrival,max(t.timestamp1) discharge from 
	
							 (select distinct  ex.**FRIENDLY_NAME** as cnumber,  f_w.**TIMESTAMP** as timestamp1  
	
								from **TABLE** f_w 
						                        --	inner join z_patient pt on pt.PatientKey = f_w.fk_patient
						                        --	inner join dim_workflowstate d_w on d_w._key = f_w.fk_workflow and d_w.Available <> 0
							                        inner join **JOIN_TABLE** ex on ex.**JOIN_KEY** = f_w.**TIMELINE_KEY**  where f_w.fk_patient ='+CAST(@patientkey as nvarchar(20))+') t group by t.cnumber Order by discharge asc'
	
								SET @ans = REPLACE(@ans, '**TABLE**', @table);
								SET @ans = REPLACE(@ans, '**TIMESTAMP**', @timestamp);
								SET @ans = REPLACE(@ans, '**FRIENDLY_NAME**', @friendlyName);
								SET @ans = REPLACE(@ans, '**JOIN_TABLE**', @join_table);

								SET @ans = REPLACE(@ans, '**JOIN_KEY**', @join_key);
								SET @ans = REPLACE(@ans, '**TIMELINE_KEY**', @timeline_key);

								--print @ans
								exec(@ans)
								IF @@ROWCOUNT=0
								BEGIN
									select 'no '+@table
								END

							END
							ELSE
							BEGIN
								select 'no '+@table+' or '+@tableName 
		                    END
    
						END
						";
                    // CREATE PROCEDURE must be the only statement in its batch, so it is sent on
                    // its own rather than with the inserts.
                    Execute(sql, null, 0);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure in the timeline block is reported through ErrorHandler and not
                // rethrown, so startup continues without these objects.
                ErrorHandler.AppHandleError(ex, "error creating MetaDataTimeline table and/or store procedure", "", "");
            }

        }


        #region "MetaData Schema"

        /// <summary>
        /// The steps run in sequence with no try block, so the first exception stops the rest and
        /// reaches Initialize, which does not catch it at this point either.
        /// </summary>
        private static void Initialize_MetaDataSchema()
        {
            UpdateMetadataTables();
            UpdateMetadataDrillThruTables();
            CreateMetadataSSOMap();
            CreateMetadataTimelineTable();
            PopulateMetadataTables();
            UpdateAvailableToBit();
            UpdateUserPreference();
        }


        /// <summary>
        /// Brings UserPreferences.UserFavWorkspace to a state where it holds 'home' by default,
        /// whether the column is new or already present.
        /// </summary>
        public static void UpdateUserPreference()
        {
            bool UserFavWorkspace_exists = SchemaInitHelper.check_column_exist("UserPreferences", "UserFavWorkspace");
            if (!UserFavWorkspace_exists)
            {
                // Adding a NOT NULL column with a DEFAULT makes SQL Server fill every existing row
                // with 'home', so no backfill is needed on this path.
                string sql = @"Alter table UserPreferences
                    Add UserFavWorkspace nvarchar(100) NOT NULL DEFAULT 'home';";
                Execute(sql, null, 0);
            }
            else
            {
                // The column already exists, possibly from an older definition without a default;
                // an empty list from the helper is taken to mean no default constraint is present.
                List<String> save_results = SchemaInitHelper.check_userdefined_constraint_exists("UserPreferences", "UserFavWorkspace");
                if (save_results.Count == 0)
                {
                    // The constraint name is fixed, so this ALTER is issued only when the helper
                    // returned an empty list.
                    string sql = @"ALTER TABLE UserPreferences ADD CONSTRAINT df_UserFavWorkspace DEFAULT 'home' FOR UserFavWorkspace;";
                    Execute(sql, null, 0);
                }

                // Backfill runs on every start in this branch; once blank values are gone it
                // matches no rows.
                string sql2 = "UPDATE UserPreferences SET UserFavWorkspace = 'home' WHERE UserFavWorkspace IS NULL OR UserFavWorkspace = ''";
                Execute(sql2, null, 0);
            }
        }

        #region updatingAvailableToBit

        /// <summary>
        /// updates the vailable field in the palette table from a char to a bit if necessary
        /// </summary>
        private static void UpdateAvailableToBit()
        {

            // Reads the declared type of MetaDataPaletteConfiguration.Available; if no such column
            // is found the list comes back empty.
            string sql = @" SELECT  data_type
                                    FROM information_schema.columns
                                    WHERE table_name = 'MetaDataPaletteConfiguration'  and COLUMN_NAME ='Available'";
            List<string> DataType = new List<string>();
            // The null is cast to Dictionary<string, object> to choose that Query overload; no
            // parameters are bound.
            DataType = Query<string>(sql, (System.Collections.Generic.Dictionary<string, object>)null);
            // An empty result, for a missing table or column, skips the conversion entirely.
            if (DataType.Count > 0)
            {

                string data_Type = DataType[0];
                // Only a char column is converted; once Available is bit, later starts find 'bit'
                // here and do nothing, so the conversion happens once.
                if (data_Type.ToLower().Equals("char"))
                {
                    // The new column is NOT NULL with default 1, so every existing row holds 1
                    // until the update below overwrites it.
                    sql = @"Alter table MetaDataPaletteConfiguration
                    Add Available_bool bit not null default 1;";
                    bool Success = SchemaInitHelper.check_add_column("MetaDataPaletteConfiguration", "Available_bool", sql);
                    // All remaining steps depend on the new column being in place, so nothing is
                    // copied or dropped unless the add reports success.
                    if (Success)
                    {
                        // The copy must run before Available is dropped. Example: 'Y' becomes 1,
                        // while 'N' or NULL falls to the ELSE branch and becomes 0.
                        sql =
                            @"update MetaDataPaletteConfiguration set
                                Available_bool = (case when Available = 'Y' then 1 else 0 end);";

                        Execute(sql, null, 0);

                        // SQL Server will not drop a column that a constraint such as a default
                        // depends on, so every constraint the helper lists for Available is
                        // dropped first.
                        List<String> save_results = SchemaInitHelper.check_userdefined_constraint_exists("MetaDataPaletteConfiguration", "Available");
                        if (save_results != null && save_results.Count > 0)
                        {
                            save_results.ForEach(x =>
                            {
                                // Doubling each ']' keeps the name intact inside bracket quoting,
                                // e.g. a constraint named DF_a]b is written as [DF_a]]b].
                                sql = "ALTER TABLE MetaDataPaletteConfiguration DROP CONSTRAINT [" + x.Replace("]", "]]") + "];";
                                Execute(sql, null, 0);
                            });
                        }
                        sql = "ALTER TABLE MetaDataPaletteConfiguration DROP COLUMN Available; ";
                        Execute(sql, null, 0);
                        // With 'COLUMN', sp_rename takes table.column as its first argument;
                        // afterwards the bit column carries the old name Available.
                        sql = "EXEC sp_rename 'MetaDataPaletteConfiguration.Available_bool', 'Available', 'COLUMN';";
                        Execute(sql, null, 0);
                    }
                }
            }
        }

        #endregion updatingAvailableToBit 
        private static void PopulateMetadataTables()
        {

        }
        /// <summary>
        /// Creates the timeline table and seeds it, then creates TimelineDataFiller; Initialize
        /// repeats these steps with its own checks.
        /// </summary>
        private static void CreateMetadataTimelineTable()
        {
            // Existence is captured before the create call, so seed rows go in only when this call
            // found no table; a table that already exists, even empty, is not reseeded.
            bool exists = SchemaInitHelper.check_table_exist("MetaDataTimeline");
            string sql = "";
            #region "Create z_timeline table "
            sql = @"CREATE TABLE [dbo].[MetaDataTimeline](
                        	[_id] [bigint] NOT NULL,
	                        [timeline_column] [nvarchar](48) NULL,
	                        [timeline_table] [nvarchar](48) NULL,
	                        [FriendlyName] [nvarchar](48) NULL,
	                        [join_table] [nvarchar](48) NULL,
	                        [join_key] [nvarchar](48) NULL,
	                        [timestamp_column] [nvarchar](16) NULL,
	                        [join_table_friendlyName] [nvarchar](48) NULL,
	                        [timeline_chart_type] [nvarchar](8) NULL)";

            SchemaInitHelper.check_create_table("MetadataTimeline", sql);

            #region "insert default rows"
            if (!exists)
            {
                string insertTimeline = @"INSERT [dbo].[MetaDataTimeline] ([_id], [timeline_column], [timeline_table], [FriendlyName], [join_table], [join_key], [timestamp_column], [join_table_friendlyName], [timeline_chart_type])";
                sql = insertTimeline + @" VALUES (1, N'val_maxHR', N'Exam_CQI', N'HR', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (2, N'val_maxRR', N'Exam_CQI', N'RR', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (3, N'val_maxSpO2', N'Exam_CQI', N'SPO2', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (4, N'fk_procedurename', N'fact_performedprocedures', N'Procedure', N'dim_procedurename', N'_key', N'_ts_when', N'FriendlyName', N'Label');";
                sql += insertTimeline + @" VALUES (5, N'fk_med_name', N'fact_meds', N'Meds', N'dim_medication', N'_key', N'ts_when', N'FriendlyName', N'Label')";
                sql += insertTimeline + @" VALUES (6, N'val_maxsystolic', N'Exam_CQI', N'BP Systolic', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (7, N'val_maxsystolic_maxdiastolic', N'Exam_CQI', N'BP Diastolic', NULL, NULL, N'ts_start', NULL, N'Series');";
                sql += insertTimeline + @" VALUES (8, N'fk_case', N'fact_workflow', N'Patient Workflow', N'Exam_CQI', N'ExamKey', N'ts_when', N'anumber', N'Scatter')";

                // All eight INSERTs run in one Execute call; the timeline_chart_type values here
                // decide which procedure section reads each row.
                Execute(sql, null, 0);
            }
            #endregion

            #endregion

            #region "create z_TimelineData stored procedure"
            const string TimelineDataFiller = "TimelineDataFiller";

            // Same guard as in Initialize: the CREATE is issued only when the check reports the
            // procedure missing, and an existing body is kept.
            bool timelineStoredProc = SchemaInitHelper.check_sub_procedure_exist(TimelineDataFiller);
            if (!timelineStoredProc)
            {
                // The vitals column list comes from STUFF over FOR XML PATH: with the seed rows it
                // yields
                // val_maxHR,val_maxRR,val_maxSpO2,val_maxsystolic,val_maxsystolic_maxdiastolic.
                // The label and scatter sections test two tables with OBJECT_ID(a) & OBJECT_ID(b):
                // a bitwise AND with a NULL operand is NULL, so the test passes only when both
                // tables exist. Placeholders such as **TABLE** are swapped in with REPLACE before
                // exec. The case label keeps the last six characters, so 'A12345678' becomes
                // '*-345678'.
                sql = @"CREATE Procedure [dbo].[TimelineDataFiller] @patientkey int , @startTime varchar(48), @endTime varchar(48)
                            as
                            begin

	                            DECLARE @vitalcols AS NVARCHAR(MAX),
			                            @medtable AS NVARCHAR(MAX),
			                            @vitalTable  AS NVARCHAR(MAX),
			                            @query  AS NVARCHAR(MAX),
			                            @friendlyNames AS NVARCHAR(MAX)
	
	                        
	                            ---- ************* VITALS **************-----
		 
							    SELECT distinct @vitaltable=z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='Series'
							
							    IF (OBJECT_ID('dbo.'+@vitalTable) )  IS NOT NULL
							    BEGIN
	                        
								    set @patientkey = case when @patientkey <= 0 then null else @patientkey end
								    select @vitalcols = STUFF((SELECT ',' + tl.timeline_column from MetaDataTimeline tl where timeline_table=@vitalTable  FOR XML PATH('') ), 1, 1, '')

								    --select @eventcols = STUFF((SELECT ',' + tl.timeline_column from z_timeline tl where timeline_table='fact_meds' FOR XML PATH('')), 1, 1, '')      
	
								    set @friendlyNames =  'SELECT t1.FriendlyName as VitalNames from MetaDataTimeline t1 where timeline_table = ''**VITALTABLE**'''

								    SET @friendlyNames = REPLACE(@friendlyNames, '**VITALTABLE**', @vitalTable);

								    set @query = 'SELECT ' + @vitalcols + ',ec.ts_start as timestamp from '+@vitalTable+' AS ec where ec.fk_patient='+CAST(@patientkey as nvarchar(20))
								    +case when @startTime is not null AND @endTime is not null then ' AND ec.ts_start BETWEEN @startTime AND @endTime'
	
								    else ' Order by ts_start ASC' end
										
								    exec (@friendlyNames)
	
								    exec sp_executesql @query, N'@startTime varchar(48), @endTime varchar(48)', @startTime, @endTime;
								    IF @@ROWCOUNT=0
								    BEGIN
									    select 'no Vitals!'
								    END

							    END
							    ELSE
							    BEGIN
								    SELECT 'No VitalNames'
								    SELECT 'No Vital Data'
							    END

	                            ---- ********* MEDS and Procedures *********----

	                            DECLARE @sql nvarchar(max)
	                            DECLARE @table nvarchar(max)
	                            DECLARE @timestamp nvarchar(MAX)
	                            DECLARE @tableName nvarchar(MAX)
	                            DECLARE @timeline_key nvarchar(MAX)

	
	                            DECLARE Table_Cursor CURSOR LOCAL FOR 
	                            SELECT z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='label'
	
	                            OPEN Table_Cursor

	                            FETCH NEXT FROM Table_Cursor INTO
		                            @tableName

	                            WHILE @@FETCH_STATUS = 0
	                            BEGIN
		
		                            select @table = join_table from MetaDataTimeline where timeline_table = @tableName
				                
				                    IF (OBJECT_ID('dbo.'+@tableName) & OBJECT_ID('dbo.'+@table))  IS NOT NULL
				                    BEGIN
					                    select @timeline_key = z.timeline_column from MetaDataTimeline z where z.timeline_table = @tableName
					                    select distinct @timestamp = timestamp_column from MetaDataTimeline where timeline_table = @tableName

					                    SET @sql = 'select distinct FriendlyName ,**TIMESTAMP** as timestamp from **TABLE** jt,'+@tableName+' fm where fk_patient = '+CAST(@patientkey as nvarchar(20))+' AND fm.'+@timeline_key+'=jt._key order by **TIMESTAMP** ASC';
					                    SET @sql = REPLACE(@sql, '**TABLE**', @table);
					                    SET @sql = REPLACE(@sql, '**TIMESTAMP**', @timestamp);

					                    exec(@sql)
					                    IF @@ROWCOUNT=0
					                    BEGIN
						                    select 'no '+@table
					                    END
				
				                    END
				                    ELSE
				                    BEGIN
					                    select 'no '+@table+' or '+@tableName 
		                            END

		                            FETCH NEXT FROM Table_Cursor INTO
		                            @tableName

	                            END

	                        CLOSE Table_Cursor



	                        ---- ********* Patient Arrival and Discharge info. grouped by Case Number *********----

	                        DECLARE @ans nvarchar(max)
	                        DECLARE @join_table nvarchar(max)
	                        DECLARE @join_key nvarchar(max)
	                        DECLARE @friendlyName nvarchar(max)


	                        SELECT @table=z.timeline_table from MetaDataTimeline z where z.timeline_chart_type='Scatter'

	
	                        select @join_table = z.join_table,@timeline_key = z.timeline_column, @join_key = z.join_key,@friendlyName = z.join_table_friendlyName
		                        ,@timestamp = timestamp_column from MetaDataTimeline z where timeline_table = @table
								
							IF (OBJECT_ID('dbo.'+@join_table) & OBJECT_ID('dbo.'+@table))  IS NOT NULL
							BEGIN

								SET @ans ='select ''*-''+RIGHT(t.cnumber, 6) as caseNumber, min(t.timestamp1) arrival,max(t.timestamp1) discharge from 
	
							 (select distinct  ex.**FRIENDLY_NAME** as cnumber,  f_w.**TIMESTAMP** as timestamp1  
	
								from **TABLE** f_w 
						                        --	inner join z_patient pt on pt.PatientKey = f_w.fk_patient
						                        --	inner join dim_workflowstate d_w on d_w._key = f_w.fk_workflow and d_w.Available <> 0
							                        inner join **JOIN_TABLE** ex on ex.**JOIN_KEY** = f_w.**TIMELINE_KEY**  where f_w.fk_patient ='+CAST(@patientkey as nvarchar(20))+') t group by t.cnumber Order by discharge asc'
	
								SET @ans = REPLACE(@ans, '**TABLE**', @table);
								SET @ans = REPLACE(@ans, '**TIMESTAMP**', @timestamp);
								SET @ans = REPLACE(@ans, '**FRIENDLY_NAME**', @friendlyName);
								SET @ans = REPLACE(@ans, '**JOIN_TABLE**', @join_table);

								SET @ans = REPLACE(@ans, '**JOIN_KEY**', @join_key);
								SET @ans = REPLACE(@ans, '**TIMELINE_KEY**', @timeline_key);

								--print @ans
								exec(@ans)
								IF @@ROWCOUNT=0
								BEGIN
									select 'no '+@table
								END

							END
							ELSE
							BEGIN
								select 'no '+@table+' or '+@tableName 
		                    END
    
						END
						";
                // Sent alone, since CREATE PROCEDURE cannot share a batch with other statements.
                Execute(sql, null, 0);
            }
            #endregion 
        }

        /// <summary>
        /// Ensures MetaDataSSOMap exists with the role, claim and filter columns, adding any that
        /// an older table lacks.
        /// </summary>
        private static void CreateMetadataSSOMap()
        {
            // The SET options run in the same batch as CREATE TABLE; ANSI_PADDING and
            // QUOTED_IDENTIFIER are recorded for the table and its varchar columns at creation.
            string sql = @"  SET ANSI_NULLS ON
                                        SET QUOTED_IDENTIFIER ON
                                        SET ANSI_PADDING ON
                                        CREATE TABLE [dbo].[MetaDataSSOMap](
	                                            [_internalkey] [int] IDENTITY(1,1) NOT NULL,
	                                            [Role] [varchar](48) NOT NULL,
	                                            [MetadataId] [int] NOT NULL,
	                                            [RoleId] [int] NOT NULL,
	                                            [val_ClaimString] [varchar](48) ,
	                                            [ImplicitFilter] [bit] NULL
	                                        )
                                        ";
            SchemaInitHelper.check_create_table("MetaDataSSOMap", sql);

            // Each ADD is passed to check_add_column with its column name, so that column's
            // statement is tied to whether the column already exists.
            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                            ADD [val_ClaimString] [varchar](48)  DEFAULT ('PLEASE CONFIGURE')";
            // The added claim column is nullable; on SQL Server a DEFAULT on a nullable ADD
            // without WITH VALUES leaves existing rows NULL, and only new inserts get 'PLEASE
            // CONFIGURE'.
            SchemaInitHelper.check_add_column("MetaDataSSOMap", "val_ClaimString", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                            ADD [Role] [varchar](48)";
            SchemaInitHelper.check_add_column("MetaDataSSOMap", "Role", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                                      ADD [RoleId] int default(-1);";
            // Added this way RoleId is nullable with default -1, unlike the NOT NULL RoleId that
            // CREATE TABLE above declares.
            SchemaInitHelper.check_add_column("MetaDataSSOMap", "RoleId", sql);

            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                                      ADD [ImplicitFilter] bit  default(0);";
            // ImplicitFilter gets default 0 for new inserts; existing rows stay NULL, as with the
            // other added columns.
            SchemaInitHelper.check_add_column("MetaDataSSOMap", "ImplicitFilter", sql);


            // This ALTER runs on every start with no existence check; restating varchar(48)
            // without NOT NULL leaves the column nullable, and the default constraint is not
            // affected.
            sql = @"ALTER TABLE [dbo].[MetaDataSSOMap]
                                      ALTER COLUMN [val_ClaimString] [varchar](48);";
            SchemaInitHelper.runsql(sql);
        }


        #endregion
    }
}
