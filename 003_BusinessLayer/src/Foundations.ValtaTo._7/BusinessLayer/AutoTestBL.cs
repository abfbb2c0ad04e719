/*
 * Runs an automated check of the dashboard visual units that a chosen set of users can see, and
 * records each run and each report outcome. At start-up, Initialize creates the AutoTest metadata
 * fields synchronously. It then starts a background task that makes sure a System dashboard and an
 * "AutoTest Run History" grid visual unit built on those fields exist. RunQATool walks the
 * selected users, their dashboards and their visual units, and runs each report and, optionally, a
 * drill-thru. Before each run it logs a RunReportMapping row as in progress (1), and afterwards it
 * marks that row success (2) or failure (3). The static GlobalRunId holds the active run id, or -1
 * when no run is active; the summary methods count mapping rows by status, and the last region
 * forwards calls to AutoTestDAL.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Transactions;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Declares only static members, so GlobalRunId, the stored database name and the hint table
    /// are shared by every caller in the process.
    /// </summary>
    public class AutoTestBL
    {
        /// <summary>
        /// These error texts are also the keys of Validation_err_message_hints, so each must stay
        /// distinct and match its hint entry exactly.
        /// </summary>
        public const string RUN_NAME_NOT_UNIQUE = "Run name already exists.";
        public const string AUTOTEST_RUNNING = "Run is already initiated.";
        public const string RUN_NAME_EMPTY = "Run name cannot be empty.";
        public const string RUN_CREATION_FAILED = "New run creation failed.";
        public const string AUTOTEST_NOT_FOUND = "Autotest object not found.";
        public const string AUTOTEST_NOT_AVAILABLE = "AutoTest Not available";

        /// <summary>
        /// Id of the run RunQATool is executing. Initialize and the end of RunQATool set it to -1,
        /// which marks that no run is active. It is a plain static property, so all callers read
        /// and write one shared value.
        /// </summary>
        public static int GlobalRunId { get; set; }
        /// <summary>
        /// Maps each error text above to a follow-up hint shown to the user. The collection
        /// initializer calls Add, so a duplicated key would throw while the type initializes and
        /// make every member of the class unusable.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string> {
            { RUN_NAME_NOT_UNIQUE, "Please enter a unique run name." },
            { RUN_NAME_EMPTY, "Please enter a run name." },
            { RUN_CREATION_FAILED, "Please try again later." },
            { AUTOTEST_RUNNING, "Please wait until current run completes." },
            { AUTOTEST_NOT_FOUND, "One of the autotest object not found." },
            { AUTOTEST_NOT_AVAILABLE, "Autotest Report not available." }
        };
        /// <summary>
        /// Assigned only from Initialize's argument. There it is qualified with the class name
        /// because the parameter has the same name.
        /// </summary>
        private static string defaultDatabase = string.Empty;

        #region AutoTest BL
        /// <summary>
        /// Stores the database name, initializes the AutoTest data layer and creates any missing
        /// AutoTest metadata, all synchronously. It then starts the dashboard and visual-unit setup
        /// on a background task and returns without waiting for it. moreinfo is not read. Failures
        /// in the synchronous steps go to ErrorHandler instead of being rethrown, so the caller's
        /// start-up continues.
        /// </summary>
        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            try
            {
                AutoTestBL.defaultDatabase = defaultDatabase;

                AutoTestDAL.Initialize();
                // Must finish before the background task starts, because that task looks up the
                // Successful Reports, Failed Reports, Failed Drill-Thrus, Auto test End date, Run
                // Name and Status fields by name and throws if any of them is missing.
                CreateMetadatas();

                //Create Visual Unit to display AutoTest results
                Task longRunningTask = new Task(() =>
                {
                    // Blocks only this background task until AppSettingBL reports the critical
                    // bootstrap as done; Initialize has already moved on by then.
                    AppSettingBL.WaitForCriticalBootStrap();

                    // The dashboard and visual unit are created on behalf of a fixed bootstrap
                    // user found by email. If that user is missing, the exception is thrown
                    // outside the inner try. It therefore faults the task, and neither the inner
                    // catch nor Initialize's catch records it.
                    DTO_User bootStrapUser = UserBL.GetUserByEmail("hlsysadmin@valtato.com", masterMode: false);
                    if (bootStrapUser == null)
                        throw new Exception("Bootstrap User Not Found, Auto Test Report init error");

                    try
                    {
                        // Reused for every metadata lookup below; each lookup clears it and then
                        // adds a FieldName and CategoryName pair.
                        Dictionary<string, object> whereParams = new Dictionary<string, object>();

                        #region Make sure Dashboard exists
                        // Creates the System dashboard when none exists. After a successful add it
                        // reloads the dashboard by the returned id, so systemDashBoard is not null
                        // for the visual unit step. A failed add throws, and the rest of the setup
                        // is skipped.
                        DTO_DashBoard systemDashBoard = DashBoardDAL.GetDashBoardByName("System");
                        if (systemDashBoard == null)
                        {
                            Response_AddNewDashBoard response = DashBoardBL.AddNewDashBoard("System", "System", 1, bootStrapUser, "");
                            if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                            {
                                systemDashBoard = DashBoardBL.GetDashBoard(response.DashBoardId, null);
                            }
                            else
                            {
                                throw new Exception("Unable to create System Dashboard");
                            }
                        }
                        #endregion

                        #region If Visual Unit Not Exists then Create One
                        // The visual unit is built only when none with this name exists, so
                        // repeated start-ups do not add a second one. The name checked here must
                        // match the Name set on the request below, or a new unit would be created
                        // on every start.
                        DTO_VisualUnit vu = VisualUnitDAL.GetVisualUnitByName("AutoTest Run History");
                        if (vu == null)
                        {
                            Request_EditSaveVisualUnit request = new Request_EditSaveVisualUnit();
                            List<DTO_VisualUnitDetail> measureList = new List<DTO_VisualUnitDetail>();
                            DTO_VisualUnitDetail viewDetail = new DTO_VisualUnitDetail();
                            List<DTO_VisualUnitDetail> filterableList = new List<DTO_VisualUnitDetail>();
                            List<DTO_VisualUnitDetail> xAxisList = new List<DTO_VisualUnitDetail>();
                            List<DTO_VisualUnitDetail> SortCategoryList = new List<DTO_VisualUnitDetail>();

                            // An empty shell is created first to get a VisualUnitId. The save
                            // request below fills in that id, and the same id is later attached to
                            // the dashboard.
                            DTO_VisualUnit SelectedViewDetail = VisualUnitBL.CreateEmptyShellVisualUnit(bootStrapUser, "");

                            request.VisualUnitId = SelectedViewDetail.VisualUnitId;
                            request.VisualUnit.VisualUnitId = request.VisualUnitId;
                            request.VisualUnit.Name = "AutoTest Run History";
                            request.VisualUnit.Description = "AutoTest Run History";
                            request.VisualUnit.ViewerType = Helper.VisualUnitViewerType.GridView;
                            request.VisualUnit.Preview = "N";
                            request.VisualUnit.RefreshInterval = 60;
                            request.VisualUnit.PrivacyLock = Helper.PrivacyLock.Public;
                            request.VisualUnit.AllowDrillThru = "Y";
                            request.VisualUnit.UserId = bootStrapUser.Id;
                            request.VisualUnit.UpdatedByUserId = bootStrapUser.Id;

                            // The save request refers to the dashboard by its Name, while the
                            // attach call at the end uses its DashBoardId.
                            request.dashboardName = systemDashBoard.Name;

                            #region measureList
                            // Builds three summed measures: successful reports, failed reports and
                            // failed drill-thrus. Each is found by name in the AutoTest category.
                            // If any is missing, the step throws, the catch below logs it and no
                            // visual unit is saved, although the empty shell already exists.
                            measureList = new List<DTO_VisualUnitDetail>();
                            viewDetail = new DTO_VisualUnitDetail();

                            whereParams.Clear();
                            whereParams.Add("FieldName", "Successful Reports");
                            whereParams.Add("CategoryName", "AutoTest");

                            // FirstOrDefault takes the first match, so if a field name is
                            // duplicated, the row the data layer returns first is used.
                            var mdp = MetaDataDAL.GetAllMetaDataValues(whereParams).FirstOrDefault();
                            if (mdp == null)
                            {
                                throw new Exception("Unable to create AutoTest Run History Visual Unit");
                            }

                            viewDetail = new DTO_VisualUnitDetail();
                            viewDetail.MetaDataId = mdp.FieldKey;
                            viewDetail.AxisType = "M";
                            viewDetail.AggregateFunction = Helper.HLAggregateFunction.SUM;
                            viewDetail.AggregateFunctionName = viewDetail.AggregateFunction.ToString();
                            viewDetail.DisplayOrder = 0;
                            viewDetail.AxisSubType = Helper.AxisSubType.None;
                            measureList.Add(viewDetail);

                            whereParams.Clear();
                            whereParams.Add("FieldName", "Failed Reports");
                            whereParams.Add("CategoryName", "AutoTest");

                            mdp = MetaDataDAL.GetAllMetaDataValues(whereParams).FirstOrDefault();
                            if (mdp == null)
                            {
                                throw new Exception("Unable to create AutoTest Run History Visual Unit");
                            }

                            viewDetail = new DTO_VisualUnitDetail();
                            viewDetail.MetaDataId = mdp.FieldKey;
                            viewDetail.AxisType = "M";
                            viewDetail.AggregateFunction = Helper.HLAggregateFunction.SUM;
                            viewDetail.AggregateFunctionName = viewDetail.AggregateFunction.ToString();
                            viewDetail.DisplayOrder = 0;
                            viewDetail.AxisSubType = Helper.AxisSubType.None;
                            measureList.Add(viewDetail);

                            whereParams.Clear();
                            whereParams.Add("FieldName", "Failed Drill-Thrus");
                            whereParams.Add("CategoryName", "AutoTest");

                            mdp = MetaDataDAL.GetAllMetaDataValues(whereParams).FirstOrDefault();
                            if (mdp == null)
                            {
                                throw new Exception("Unable to create AutoTest Run History Visual Unit");
                            }

                            viewDetail = new DTO_VisualUnitDetail();
                            viewDetail.MetaDataId = mdp.FieldKey;
                            viewDetail.AxisType = "M";
                            viewDetail.AggregateFunction = Helper.HLAggregateFunction.SUM;
                            viewDetail.AggregateFunctionName = viewDetail.AggregateFunction.ToString();
                            viewDetail.DisplayOrder = 0;
                            viewDetail.AxisSubType = Helper.AxisSubType.None;
                            measureList.Add(viewDetail);

                            request.VisualUnit.MeasureList = measureList;
                            #endregion

                            #region filterableList
                            // The grid gets a single filter on the run end date field with the
                            // value "has valid date". That field is created in the Common region
                            // of CreateMetadatas.
                            whereParams.Clear();
                            whereParams.Add("FieldName", "Auto test End date");
                            whereParams.Add("CategoryName", "AutoTest");

                            mdp = MetaDataDAL.GetAllMetaDataValues(whereParams).FirstOrDefault();
                            if (mdp == null)
                            {
                                throw new Exception("Unable to create AutoTest Run History Visual Unit");
                            }

                            filterableList = new List<DTO_VisualUnitDetail>();
                            viewDetail = new DTO_VisualUnitDetail();
                            viewDetail.MetaDataId = mdp.FieldKey;
                            viewDetail.AxisType = "F";
                            viewDetail.DisplayOrder = 0;
                            viewDetail.FilterValue = "has valid date";
                            viewDetail._internal_types_filterlookup = 16;
                            viewDetail.FilterDisplayText = "has valid date";
                            filterableList.Add(viewDetail);
                            request.VisualUnit.FilterableList = filterableList;
                            #endregion

                            #region xaxisList
                            // Run Name and Status form the grid's X axis, both with the
                            // UserDefined aggregate. Both come from the loop in CreateMetadatas
                            // over the RunDetail columns.
                            whereParams.Clear();
                            whereParams.Add("FieldName", "Run Name");
                            whereParams.Add("CategoryName", "AutoTest");

                            mdp = MetaDataDAL.GetAllMetaDataValues(whereParams).FirstOrDefault();
                            if (mdp == null)
                            {
                                throw new Exception("Unable to create AutoTest Run History Visual Unit");
                            }

                            xAxisList = new List<DTO_VisualUnitDetail>();
                            viewDetail = new DTO_VisualUnitDetail();
                            viewDetail.MetaDataId = mdp.FieldKey;
                            viewDetail.AxisType = "X";
                            viewDetail.AggregateFunction = Helper.HLAggregateFunction.UserDefined;
                            viewDetail.AggregateFunctionName = viewDetail.AggregateFunction.ToString();
                            viewDetail.DisplayOrder = 0;
                            viewDetail.AxisSubType = Helper.AxisSubType.None;
                            xAxisList.Add(viewDetail);

                            whereParams.Clear();
                            whereParams.Add("FieldName", "Status");
                            whereParams.Add("CategoryName", "AutoTest");

                            mdp = MetaDataDAL.GetAllMetaDataValues(whereParams).FirstOrDefault();
                            if (mdp == null)
                            {
                                throw new Exception("Unable to create AutoTest Run History Visual Unit");
                            }

                            viewDetail = new DTO_VisualUnitDetail();
                            viewDetail.MetaDataId = mdp.FieldKey;
                            viewDetail.AxisType = "X";
                            viewDetail.AggregateFunction = Helper.HLAggregateFunction.UserDefined;
                            viewDetail.AggregateFunctionName = viewDetail.AggregateFunction.ToString();
                            viewDetail.DisplayOrder = 0;
                            viewDetail.AxisSubType = Helper.AxisSubType.None;
                            xAxisList.Add(viewDetail);

                            request.VisualUnit.XAxisList = xAxisList;
                            #endregion

                            // Saves the filled request for the shell created above. The dashboard
                            // link is added afterwards using the shell's id.
                            Response_EditSaveVisualUnit response = VisualUnitBL.EditSaveVisualUnit(request, bootStrapUser, skipGuidCheck: false);
                            DashBoardDAL.AddVisualUnitToDashBoard(systemDashBoard.DashBoardId, SelectedViewDetail.VisualUnitId, 5);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Errors raised after the bootstrap user check are traced and passed to
                        // ErrorHandler. They cannot reach Initialize, which has already returned.
                        TracerHelper.Info($"AutoTest Report Initialization Error: {ex.Message} {ex.StackTrace}", "Platform", nameof(Initialize));
                        ErrorHandler.AppHandleError(ex, "Bootstrap User", "", "");
                    }
                });
                // Start schedules the task on the thread pool. Nothing stores or awaits it after
                // this line.
                longRunningTask.Start();

                // Sets the active-run marker to -1, meaning no AutoTest run is in progress, as
                // soon as the setup task is scheduled.
                GlobalRunId = -1;
            }
            catch (Exception ex)
            {
                // Catches only failures in the synchronous steps above; exceptions inside the
                // started task never reach this block.
                ErrorHandler.AppHandleError(ex, "exception in AutoTestBL Initialize: ", "", "");
            }
        }
        /// <summary>
        /// Makes sure each AutoTest metadata field exists. For each field it queries by FieldName
        /// and CategoryName and, only when nothing matches, first creates a palette configuration
        /// and then a metadata field bound to the FieldKey that call returned. That order is
        /// required because the field row needs that key. Measures count RunReportMapping rows
        /// (alias rem) filtered by status and run type in SqlFilter, and the other fields map
        /// RunDetail columns under alias qar.
        /// </summary>
        private static void CreateMetadatas()
        {
            DTO_MetaDataPaletteConfiguration mpc = new DTO_MetaDataPaletteConfiguration();
            DTO_MetaDataField mdf = new DTO_MetaDataField();
            Dictionary<string, object> queryParams = new Dictionary<string, object>();
            MetaDataBL mBL = new MetaDataBL();

            #region Total Runs Measure
            queryParams.Clear();
            queryParams.Add("FieldName", "run count");
            queryParams.Add("CategoryName", "AutoTest");
            // result is true when at least one metadata row matches, and then creation is skipped.
            bool result = MetaDataDAL.GetAllMetaDataValues(queryParams).Count() > 0 ? true : false;

            if (!result)
            {
                mpc.CategoryName = "AutoTest";
                mpc.FieldName = "Run Count";
                mpc.DataType = Helper.HLDataType.NUMBER;
                mpc.DisplayInPalette = false;
                mpc.Available = true;
                mpc.Filterable = false;
                mpc.Measurable = true;
                mpc.CategoryDisplayOrder = 999;
                mpc.FieldDisplayOrder = 1;

                // Run Count counts RunDetail rows by their _key column, which is also set as the
                // join key for the AutoTest fact group.
                mdf.ColumnName = "_key";
                mdf.TableName = "RunDetail";
                mdf.AliasName = "qar";
                mdf.FactGroupName = "AutoTest";
                mdf.FactTableJoinKey = "_key";
                mdf.DrillThruDefault = true;
                mdf.DrillThruType = "AutoTest";
                mpc.FieldDesc = "Total Runs";

                DTO_MetaDataPaletteConfiguration resp = mBL.CreateMetadataPaletteConfiguration(mpc);
                // Links the new field to the palette entry just created; CreateMetaDataField must
                // come after this assignment.
                mdf.FieldKey = resp.FieldKey;

                mBL.CreateMetaDataField(mdf);
            }

            queryParams.Clear();
            queryParams.Add("FieldName", "successful reports");
            queryParams.Add("CategoryName", "AutoTest");
            result = MetaDataDAL.GetAllMetaDataValues(queryParams).Count() > 0 ? true : false;

            if (!result)
            {
                mpc = new DTO_MetaDataPaletteConfiguration();
                mdf = new DTO_MetaDataField();

                mpc.CategoryName = "AutoTest";
                mpc.FieldName = "Successful Reports";
                mpc.DataType = Helper.HLDataType.NUMBER;
                mpc.DisplayInPalette = false;
                mpc.Available = true;
                mpc.Filterable = false;
                mpc.Measurable = true;
                mpc.CategoryDisplayOrder = 999;
                mpc.FieldDisplayOrder = 1;

                mdf.ColumnName = "fk_reportId";
                mdf.TableName = "RunReportMapping";
                mdf.AliasName = "rem";
                // Status 2 with run type 2 selects report runs that succeeded. These are the
                // values RunQATool writes when a report runs successfully.
                mdf.SqlFilter = "rem.fk_statusId=2 and rem.fk_runtypeId=2";
                mdf.FactGroupName = "AutoTest";
                mdf.DrillThruDefault = false;
                mdf.DrillThruType = "AutoTest";
                mpc.FieldDesc = "Total Successful Reports";

                mBL = new MetaDataBL();
                DTO_MetaDataPaletteConfiguration resp = mBL.CreateMetadataPaletteConfiguration(mpc);
                mdf.FieldKey = resp.FieldKey;

                mBL.CreateMetaDataField(mdf);
            }
            #endregion

            #region Common
            queryParams.Clear();
            queryParams.Add("FieldName", "auto test end date");
            queryParams.Add("CategoryName", "AutoTest");
            result = MetaDataDAL.GetAllMetaDataValues(queryParams).Count() > 0 ? true : false;

            if (!result)
            {
                mpc = new DTO_MetaDataPaletteConfiguration();
                mdf = new DTO_MetaDataField();

                mpc.CategoryName = "AutoTest";
                mpc.FieldName = "Auto test End date";
                mpc.DataType = Helper.HLDataType.DATETIME;
                mpc.DisplayInPalette = false;
                mpc.Available = true;
                mpc.Filterable = true;
                mpc.Measurable = false;
                mpc.CategoryDisplayOrder = 999;
                mpc.FieldDisplayOrder = 1;

                // Maps the filterable DATETIME field to RunDetail.ts_end. The history grid filters
                // on this field with "has valid date".
                mdf.ColumnName = "ts_end";
                mdf.TableName = "RunDetail";
                mdf.FactGroupName = "AutoTest";
                mdf.DrillThruDefault = false;
                mdf.AliasName = "qar";
                mdf.DrillThruType = "AutoTest";
                mpc.FieldDesc = "Run end date";

                mBL = new MetaDataBL();
                DTO_MetaDataPaletteConfiguration resp = mBL.CreateMetadataPaletteConfiguration(mpc);
                mdf.FieldKey = resp.FieldKey;

                mBL.CreateMetaDataField(mdf);
            }
            #endregion

            #region Run Name and Status, the run history report's rows
            // Creates Run Name and Status as filterable fields over RunDetail's RunName and
            // fk_statusId. Each tuple holds the field name, the column and the data type, and the
            // field name doubles as the description. This block reuses the current mBL instance
            // instead of creating a new one.
            foreach ((string fieldName, string columnName, Helper.HLDataType dataType) in new[] { ("Run Name", "RunName", Helper.HLDataType.Text), ("Status", "fk_statusId", Helper.HLDataType.Number) })
            {
                queryParams.Clear();
                queryParams.Add("FieldName", fieldName);
                queryParams.Add("CategoryName", "AutoTest");
                if (MetaDataDAL.GetAllMetaDataValues(queryParams).Count() == 0)
                {
                    mpc = new DTO_MetaDataPaletteConfiguration { CategoryName = "AutoTest", FieldName = fieldName, DataType = dataType, Available = true, Filterable = true,
                        CategoryDisplayOrder = 999, FieldDisplayOrder = 1, FieldDesc = fieldName };
                    mdf = new DTO_MetaDataField { ColumnName = columnName, TableName = "RunDetail", FactGroupName = "AutoTest", AliasName = "qar", DrillThruType = "AutoTest" };
                    // The palette configuration is created first because its FieldKey is what
                    // links the new field row to it.
                    mdf.FieldKey = mBL.CreateMetadataPaletteConfiguration(mpc).FieldKey;
                    mBL.CreateMetaDataField(mdf);
                }
            }
            #endregion

            #region Failed Reports Measure
            queryParams.Clear();
            queryParams.Add("FieldName", "failed reports");
            queryParams.Add("CategoryName", "AutoTest");
            result = MetaDataDAL.GetAllMetaDataValues(queryParams).Count() > 0 ? true : false;

            if (!result)
            {
                mpc = new DTO_MetaDataPaletteConfiguration();
                mdf = new DTO_MetaDataField();

                mpc.CategoryName = "AutoTest";
                mpc.FieldName = "Failed Reports";
                mpc.DataType = Helper.HLDataType.NUMBER;
                mpc.DisplayInPalette = false;
                mpc.Available = true;
                mpc.Filterable = false;
                mpc.Measurable = true;
                mpc.CategoryDisplayOrder = 999;
                mpc.FieldDisplayOrder = 1;

                mdf.ColumnName = "fk_reportId";
                mdf.TableName = "RunReportMapping";
                mdf.AliasName = "rem";
                // Status 3 with run type 2 counts report runs that failed. The drill-thru measure
                // below uses run type 1 instead.
                mdf.SqlFilter = "rem.fk_statusId=3 and rem.fk_runtypeId=2";
                mdf.FactGroupName = "AutoTest";
                mdf.DrillThruDefault = false;
                mdf.DrillThruType = "AutoTest";
                mpc.FieldDesc = "Total Failed Reports";

                mBL = new MetaDataBL();
                DTO_MetaDataPaletteConfiguration resp = mBL.CreateMetadataPaletteConfiguration(mpc);
                mdf.FieldKey = resp.FieldKey;

                mBL.CreateMetaDataField(mdf);
            }
            #endregion

            #region Failed Actions Measure
            queryParams.Clear();
            queryParams.Add("FieldName", "failed drill-thrus");
            queryParams.Add("CategoryName", "AutoTest");
            result = MetaDataDAL.GetAllMetaDataValues(queryParams).Count() > 0 ? true : false;

            if (!result)
            {
                mpc = new DTO_MetaDataPaletteConfiguration();
                mdf = new DTO_MetaDataField();

                mpc.CategoryName = "AutoTest";
                mpc.FieldName = "Failed Drill-Thrus";
                mpc.DataType = Helper.HLDataType.NUMBER;
                mpc.DisplayInPalette = false;
                mpc.Available = true;
                mpc.Filterable = false;
                mpc.Measurable = true;
                mpc.CategoryDisplayOrder = 999;
                mpc.FieldDisplayOrder = 1;

                mdf.ColumnName = "fk_reportId";
                mdf.TableName = "RunReportMapping";
                // Status 3 with run type 1 counts failed drill-thrus. The drill-thru type
                // AutoTestDrill sets it apart from the report measures, which use AutoTest.
                mdf.SqlFilter = "rem.fk_statusId=3 and rem.fk_runtypeId=1";
                mdf.AliasName = "rem";
                mdf.FactGroupName = "AutoTest";
                mdf.DrillThruDefault = false;
                mdf.DrillThruType = "AutoTestDrill";
                mpc.FieldDesc = "Total Failed Drill-Thrus";

                mBL = new MetaDataBL();
                DTO_MetaDataPaletteConfiguration resp = mBL.CreateMetadataPaletteConfiguration(mpc);
                mdf.FieldKey = resp.FieldKey;

                mBL.CreateMetaDataField(mdf);

                // Receives the key of the newly created field. It runs only on the start-up that
                // creates this field, not on later starts where the field already exists.
                SchemaInitDAL.Update_AutoTestRunSchema(resp.FieldKey);
            }
            #endregion
        }

        /// <summary>
        /// Runs one AutoTest pass synchronously and returns a task that is already completed, so
        /// awaiting it adds no asynchrony. For each selected user, each of their dashboards and
        /// each visual unit with a positive id, it logs a mapping row as in progress, runs the unit
        /// as that user and marks the row 2 or 3. When IsRunDrillThru is set, it also drills
        /// through the first measure. Errors for a single report are logged and the loop goes on;
        /// an error outside that scope marks the run Failed, otherwise the run is marked Completed.
        /// </summary>
        public static Task RunQATool(DTO_AutoTest requestRun, int runId, int signedInUserId)
        {
            try
            {
                // Publishes the active run id while the pass runs. It is reset to -1 after the
                // try/catch, on both paths.
                GlobalRunId = runId;

                foreach (int selectedUserId in requestRun.SelectedUsers)
                {
                    DTO_User selectedUser = UserBL.GetUserById(selectedUserId, false);
                    var userDashboards = UserDashBoardBL.GetUserDashBoards(selectedUser);

                    // A user with no dashboards is only traced as an error in the else branch, and
                    // the pass moves on to the next user.
                    if (userDashboards.Count > 0)
                    {
                        foreach (DTO_UserDashBoard dashboard in userDashboards)
                        {
                            Int32 dashboardId = dashboard.db.DashBoardId;
                            string dashboardName = dashboard.db.Name;

                            List<DTO_VisualUnit> visualunits = DashBoardBL.GetDashBoardVisualUnits(dashboardId, selectedUser);

                            if (visualunits != null)
                            {
                                var visualUnitList = visualunits;
                                if (visualUnitList.Count > 0)
                                {
                                    foreach (DTO_VisualUnit visualUnit in visualUnitList)
                                    {
                                        DTO_RunReportMapping runReportMapping = new DTO_RunReportMapping();
                                        try
                                        {
                                            // Visual units whose id converts to zero or less are
                                            // skipped, and no mapping row is written for them.
                                            var vuId = Helper.ConvertToInt32(visualUnit.VisualUnitId);
                                            if (vuId > 0)
                                            {
                                                // This call is needed to pull the exact visual unit object that is used in the application by the user
                                                DTO_VisualUnit vu = VisualUnitBL.GetVisualUnit(vuId, selectedUser, "displaytime", true);

                                                // The run request always uses the grid viewer and
                                                // carries runId and IsForceLogging from the AutoTest
                                                // request.
                                                Request_RunVisualUnitWithId request = new Request_RunVisualUnitWithId();
                                                request.ViewerType = Helper.VisualUnitViewerType.GridView;
                                                request.VisualUnitId = vuId;
                                                request.IsForceLogging = requestRun.IsForceLogging;
                                                request.runId = runId;
                                                request.ChartSwitch = new DTO_ChartSwitch();

                                                // Run type 2 marks a report run and status 1 marks
                                                // it as in progress. The insert returns the new
                                                // row's key, which later updates use to find the
                                                // same row; a failed insert yields -1.
                                                runReportMapping.fk_runId = runId;
                                                // LogRunReportMapping overwrites ts_start with the
                                                // current time on insert anyway.
                                                runReportMapping.ts_start = DateTime.Now;
                                                runReportMapping.fk_reportId = vuId;
                                                runReportMapping.fk_userId = selectedUser.Id;
                                                runReportMapping.fk_statusId = 1;
                                                runReportMapping.fk_runtypeId = 2;
                                                runReportMapping._key = AutoTestBL.LogRunReportMapping(runReportMapping, Helper.OperationType.Insert);

                                                // These transaction options are built by
                                                // CustomTransactionOptions and passed only to this
                                                // report run; the drill-thru call below gets none.
                                                TransactionOptions transactionOption = CustomTransactionOptions.CreateReadUncommittedTransactionOptions();

                                                Response_RunVisualUnitWithId response = VisualUnitBL.RunVisualUnitWithId(dashboard.db, request, selectedUser, transactionOption);
                                                // Only the Success status counts as a pass. Any
                                                // other status stores the response's message as the
                                                // error and sets status 3.
                                                if (response.Status.OperationStatus == MessageStatus.StatusType.Success)
                                                {
                                                    DataSet results = response.VisualUnitData;
                                                    DTO_VisualUnit vuData = response.VisualUnit;
                                                    runReportMapping.fk_statusId = 2;
                                                    AutoTestBL.LogRunReportMapping(runReportMapping, Helper.OperationType.Update);

                                                    TracerHelper.Info($"AutoTest RunVU Success for | RunId: {runId} | Run Name: {requestRun.RunName} | For user: {selectedUser.FullName} | ReportId: {runReportMapping.fk_reportId}", "Platform", nameof(RunQATool));

                                                    // visualUnitItemNumber and row start fresh for each
                                                    // report and both advance once per measure.
                                                    int visualUnitItemNumber = 0;
                                                    int row = 1;
                                                    string visualUnitItemCoordinates = string.Empty;
                                                    if (requestRun.IsRunDrillThru)
                                                    {
                                                        var drillthruDPs = new Utils.FoundationsResponse.RunVisualUnitWithId();
                                                        foreach (DTO_VisualUnitDetail measureList in vuData.MeasureList)
                                                        {
                                                            // Worked example: for vuId 42 with three measures,
                                                            // the cells are 42_0_1, 42_1_2 and 42_2_3.
                                                            visualUnitItemCoordinates = $"{vuId}_{visualUnitItemNumber}_{row}";

                                                            var dp = new Utils.FoundationsResponse.DrillThruDP();
                                                            dp.meId = measureList.MetaDataId;
                                                            dp.cellId = visualUnitItemCoordinates;
                                                            dp.vuDeId = measureList.DetailId;
                                                            drillthruDPs.drillThruDPList.Add(dp);

                                                            visualUnitItemNumber++;
                                                            row++;
                                                        }

                                                        // The prefix vuId_0_ keeps only item number 0, so
                                                        // only the first measure is drilled. In the example
                                                        // above, only 42_0_1 passes.
                                                        IEnumerable<Utils.FoundationsResponse.DrillThruDP> drillThruRows = drillthruDPs.drillThruDPList.Where(dp => dp.cellId.StartsWith(vuId + "_0_"));
                                                        foreach (var drillThruDP in drillThruRows)
                                                        {
                                                            DTO_RunReportMapping drillThruRunReportMapping = new DTO_RunReportMapping();

                                                            try
                                                            {
                                                                // Each drill request asks for page 1 with a page
                                                                // size of 10. It copies each dimension point of the
                                                                // drill point into DrillThruValues.
                                                                Request_DrillThruVisualUnitWithId drillRequest = new Request_DrillThruVisualUnitWithId();
                                                                drillRequest.VisualUnitId = vuId;
                                                                drillRequest.MeasureId = drillThruDP.meId;
                                                                drillRequest.DrillThruValues = new List<DTO_VisualUnitDrillThruValue>();
                                                                drillRequest.PageSize = 10;
                                                                drillRequest.PageNumber = 1;
                                                                drillRequest.IsForceLogging = requestRun.IsForceLogging;
                                                                drillRequest.runId = runId;

                                                                foreach (Utils.FoundationsResponse.DrillThruDimDP eachDimDP in drillThruDP.dimDPs)
                                                                {
                                                                    DTO_VisualUnitDrillThruValue eachParam = new DTO_VisualUnitDrillThruValue();
                                                                    eachParam.MetaDataId = eachDimDP.mdId;
                                                                    eachParam.MetaDataBinId = eachDimDP.mdBId;
                                                                    eachParam.FilterValue = eachDimDP.val;

                                                                    drillRequest.DrillThruValues.Add(eachParam);
                                                                }

                                                                List<DTO_MetaDataField> mdFields = new List<DTO_MetaDataField>();
                                                                mdFields = MetaDataDAL.GetMetaDataFields();
                                                                // The measure's fact group comes from the first
                                                                // non-deleted metadata field whose FieldKey equals
                                                                // the measure id. The full field list is reloaded
                                                                // for every drill point.
                                                                string factGroupKey = mdFields.Where(x => x.DeletedOn == null && x.FieldKey == drillThruDP.meId).FirstOrDefault().FactGroupName;

                                                                if (!string.IsNullOrEmpty(factGroupKey))
                                                                {
                                                                    // The fact group name is lowercased before the
                                                                    // lookup. An id below 0 means no drill-thru source
                                                                    // was found, and then nothing is logged or run for
                                                                    // this point.
                                                                    int id = MetadataDrillThruBL.GetMDSIdUsingFactGroup(factGroupKey.ToLower());
                                                                    if (id > -1)
                                                                    {
                                                                        drillThruRunReportMapping.fk_runId = runId;
                                                                        drillThruRunReportMapping.ts_start = DateTime.Now;
                                                                        drillThruRunReportMapping.fk_userId = selectedUser.Id;
                                                                        drillThruRunReportMapping.fk_reportId = vuId;
                                                                        drillThruRunReportMapping.fk_drillThruId = id;
                                                                        // Run type 1 marks a drill-thru row, and
                                                                        // fk_drillThruId ties it to the source found above.
                                                                        drillThruRunReportMapping.fk_runtypeId = 1;
                                                                        drillThruRunReportMapping.fk_statusId = 1;
                                                                        drillThruRunReportMapping._key = AutoTestBL.LogRunReportMapping(drillThruRunReportMapping, Helper.OperationType.Insert);

                                                                        Response_DrillThruVisualUnitWithId drillResponse = VisualUnitBL.DrillThruVisualUnitWithId(drillRequest, selectedUser, false);
                                                                        // Status 2 is written as soon as the drill call
                                                                        // returns without throwing.
                                                                        drillThruRunReportMapping.fk_statusId = 2;
                                                                        AutoTestBL.LogRunReportMapping(drillThruRunReportMapping, Helper.OperationType.Update);
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A failing drill point gets its own mapping row set
                                                                // to 3 with the exception message, and the loop
                                                                // moves to the next point. The report's own mapping
                                                                // keeps status 2.
                                                                TracerHelper.Error($"AutoTest DrillThruVU Exception for | RunId: {runId} | Run Name: {requestRun.RunName} | For user: {selectedUser.FullName} | ReportId: {drillThruRunReportMapping.fk_reportId}| DrillThruId: {drillThruRunReportMapping.fk_drillThruId} | Error: {ex.Message}", "Platform", nameof(RunQATool));
                                                                drillThruRunReportMapping.fk_statusId = 3;
                                                                drillThruRunReportMapping.errormessage = ex.Message;
                                                                drillThruRunReportMapping.fk_runtypeId = 1;
                                                                AutoTestBL.LogRunReportMapping(drillThruRunReportMapping, Helper.OperationType.Update);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The report's mapping is marked failed with the
                                                    // message from the response. No drill-thru is
                                                    // attempted for a report that did not succeed.
                                                    runReportMapping.fk_statusId = 3;
                                                    runReportMapping.errormessage = response.Status.OperationResult.Message;
                                                    AutoTestBL.LogRunReportMapping(runReportMapping, Helper.OperationType.Update);

                                                    TracerHelper.Info($"AutoTest RunVU Failed for | RunId: {runId} | Run Name: {requestRun.RunName} | For user: {selectedUser.FullName} | ReportId: {runReportMapping.fk_reportId}", "Platform", nameof(RunQATool));
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception for one visual unit marks only that
                                            // unit's mapping as failed, with run type 2. It is
                                            // passed to ErrorHandler with the user's name and the
                                            // proxy master name, or an empty string when that is
                                            // null, and the loop continues.
                                            TracerHelper.Error($"AutoTest RunVU Exception for | RunId: {runId} | Run Name: {requestRun.RunName} | For user: {selectedUser.FullName} | ReportId: {runReportMapping.fk_reportId} | Error: {ex.Message}", "Platform", nameof(RunQATool));
                                            ErrorHandler.AppHandleError(ex, $"{selectedUser.FullName.ToString()}", "", selectedUser.proxyMasterUserName != null ? selectedUser.proxyMasterUserName : "");
                                            runReportMapping.fk_statusId = 3;
                                            runReportMapping.errormessage = ex.Message;
                                            runReportMapping.fk_runtypeId = 2;
                                            AutoTestBL.LogRunReportMapping(runReportMapping, Helper.OperationType.Update);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        string msg = $"AutoTest Getting user dashboards failed for | RunId: {runId} | Run Name: {requestRun.RunName} | For user: {selectedUser.FullName}";
                        TracerHelper.Error(msg, "Platform", nameof(RunQATool));
                    }
                }

                // Reached after every user has been processed. The run is marked Completed even
                // when some reports failed, because those failures were caught inside the loop.
                LogRunDetails(signedInUserId, Helper.OperationType.Update, runId, Helper.AutoTestStatus.Completed);
            }
            catch (Exception ex)
            {
                TracerHelper.Error($"AutoTest Method Exception for | RunId: {runId} | Run Name: {requestRun.RunName} | Error: {ex.Message}", "Platform", nameof(RunQATool));
                // Only exceptions outside the per-report try land here, for example a failed user
                // lookup or dashboard query. They end the pass early and mark the whole run
                // Failed.
                LogRunDetails(signedInUserId, Helper.OperationType.Update, runId, Helper.AutoTestStatus.Failed);
            }

            // Runs on both paths, so the active-run marker is cleared whether the pass completed
            // or failed.
            GlobalRunId = -1;
            TracerHelper.Info($" AutoTestRun Completed for RunId : {runId} | Run Name: {requestRun.RunName}", "Platform", nameof(RunQATool));
            return Task.FromResult("completed");
        }

        /// <summary>
        /// For Insert, writes a new RunDetail row and returns its key. For Update, changes the
        /// status of run runId and returns runId. The result is -1 when the data layer returns zero
        /// or less, or when the operation is neither Insert nor Update.
        /// </summary>
        public static int LogRunDetails(int userId, Helper.OperationType operationType, int runId, Helper.AutoTestStatus qastatus, DTO_AutoTest request = null)
        {
            switch (operationType)
            {
                case Helper.OperationType.Insert:
                    DTO_RunDetail runDetail = new DTO_RunDetail();
                    var guid = Guid.NewGuid();
                    runDetail.Guid = guid.ToString();
                    runDetail.fk_userId = userId;
                    // The Insert path dereferences request, so callers must pass it for Insert.
                    // runId and qastatus are ignored on this path.
                    runDetail.RunName = request.RunName;
                    runDetail.ts_end = DateTime.Now;
                    runDetail.ts_start = DateTime.Now;
                    runDetail.fk_scopeId = (int)request.ScopeId;
                    // A new run starts with status 1, and both timestamps are set to the current
                    // time.
                    runDetail.fk_statusId = 1;
                    var insertResult = AutoTestBL.InsertRun(runDetail);
                    if (insertResult > 0)
                    {
                        return insertResult;
                    }

                    break;

                case Helper.OperationType.Update:
                    // The Update path uses only runId and qastatus; userId and request are
                    // ignored.
                    var updateResult = AutoTestBL.UpdateRunDetail(runId, qastatus);
                    if (updateResult > 0)
                    {
                        return runId;
                    }

                    break;
                default:
                    break;
            }

            return -1;
        }

        /// <summary>
        /// Inserts or updates one run-report mapping. Insert stamps ts_start with the current time
        /// and returns the new key, while Update returns the mapping's existing _key. A null
        /// mapping, a data-layer result of zero or less, or any other operation type gives -1.
        /// </summary>
        public static int LogRunReportMapping(DTO_RunReportMapping runReportMapping, Helper.OperationType operationType)
        {
            if (runReportMapping != null)
            {
                switch (operationType)
                {
                    case Helper.OperationType.Insert:
                        runReportMapping.ts_start = DateTime.Now;
                        var insertResult = AutoTestBL.InsertRunReportMapping(runReportMapping);
                        if (insertResult > 0)
                        {
                            return insertResult;
                        }

                        break;

                    case Helper.OperationType.Update:
                        var updateResult = AutoTestBL.UpdateRunReportMapping(runReportMapping);
                        if (updateResult > 0)
                        {
                            return runReportMapping._key;
                        }

                        break;
                    default:
                        break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds a summary for one run: the RunDetail row when isRunDetails is true, then counts
        /// of its mapping rows. Example: statuses 1, 2, 2 and 3 give 4 in total, 1 failed, 2
        /// succeeded and 1 in progress. Rows with any other status count only toward the total.
        /// </summary>
        public static DTO_AutoTest GetRunDetailsWithId(int runId, bool isRunDetails)
        {
            DTO_AutoTest autoTestResponse = new DTO_AutoTest();

            if (isRunDetails)
            {
                autoTestResponse.RunDetail = AutoTestBL.GetRunDetailById(runId);
            }

            if (autoTestResponse != null)
            {
                // Report rows and drill-thru rows are counted together, because the run type is
                // not filtered here.
                var runReportMappings = AutoTestBL.GetRunReportMappings(runId);
                autoTestResponse.TotalReports = runReportMappings.Count();
                autoTestResponse.TotalReportsFailed = runReportMappings.Where(x => x.fk_statusId == 3).Count();
                autoTestResponse.TotalReportsSuccess = runReportMappings.Where(x => x.fk_statusId == 2).Count();
                autoTestResponse.TotalReportsInProgress = runReportMappings.Where(x => x.fk_statusId == 1).Count();
            }

            return autoTestResponse;
        }

        /// <summary>
        /// Lowercases the name before the lookup and returns true when any row comes back. A null
        /// runName throws at the ToLower call.
        /// </summary>
        public static bool IsExistRunName(string runName)
        {
            var runDetails = AutoTestBL.GetRunDetailByName(runName.ToLower());
            if (runDetails != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads runs through GetRuns(totalRuns). For each run it loads the mapping rows and counts
        /// them by status, as GetRunDetailsWithId does, so it makes one mapping query per run. A
        /// null run list yields an empty list.
        /// </summary>
        public static List<DTO_AutoTest> GetAllRunDetails(int totalRuns)
        {
            List<DTO_AutoTest> runDetailsList = new List<DTO_AutoTest>();
            var runs = AutoTestBL.GetRuns(totalRuns);
            if (runs != null)
            {
                runs?.ForEach(x =>
                {
                    DTO_AutoTest response = new DTO_AutoTest();
                    response.RunDetail = x;
                    var runReportMappings = AutoTestBL.GetRunReportMappings(x._key);
                    response.TotalReports = runReportMappings.Count();
                    response.TotalReportsFailed = runReportMappings.Where(y => y.fk_statusId == 3).Count();
                    response.TotalReportsSuccess = runReportMappings.Where(y => y.fk_statusId == 2).Count();
                    response.TotalReportsInProgress = runReportMappings.Where(y => y.fk_statusId == 1).Count();
                    runDetailsList.Add(response);
                });
            }

            return runDetailsList;
        }
        #endregion

        #region  Data Access methods
        /// <summary>
        /// Each method in this region forwards its arguments to the AutoTestDAL method of the same
        /// name and returns the result unchanged.
        /// </summary>
        public static int UpdateRunDetail(int runId, Helper.AutoTestStatus qaStatus)
        {
            return AutoTestDAL.UpdateRunDetail(runId, qaStatus);
        }

        public static DTO_RunDetail GetRunDetailById(int runId)
        {
            return AutoTestDAL.GetRunDetailById(runId);
        }

        public static DTO_RunDetail GetRunDetailByName(string runName)
        {
            return AutoTestDAL.GetRunDetailByName(runName);
        }

        public static List<DTO_RunReportMapping> GetRunReportMappings(int runId)
        {
            return AutoTestDAL.GetRunReportMappings(runId);
        }

        public static List<DTO_RunDetail> GetRuns(int count)
        {
            return AutoTestDAL.GetRuns(count);
        }

        /// <summary>
        /// LogRunDetails treats a result above zero as the new run's key.
        /// </summary>
        public static int InsertRun(DTO_RunDetail runDetail)
        {
            return AutoTestDAL.InsertRun(runDetail);
        }

        /// <summary>
        /// LogRunReportMapping treats a result above zero as success and then returns the mapping's
        /// own _key.
        /// </summary>
        public static int UpdateRunReportMapping(DTO_RunReportMapping runReportMapping)
        {
            return AutoTestDAL.UpdateRunReportMapping(runReportMapping);
        }

        /// <summary>
        /// LogRunReportMapping treats a result above zero as the new mapping key, which RunQATool
        /// stores for the later updates.
        /// </summary>
        public static int InsertRunReportMapping(DTO_RunReportMapping runReportMapping)
        {
            return AutoTestDAL.InsertRunReportMapping(runReportMapping);
        }
        #endregion
    }
}
