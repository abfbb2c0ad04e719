/*
 * Manages help requests, which work like support tickets. It builds their dashboard and report
 * views at startup, validates new and edited requests, records field-level changes and tells
 * watching users about them. Initialize runs some setup synchronously, then starts a background
 * task that creates the dashboard and four table visual units owned by a bootstrap user. After
 * that it records their ids in the "ImmutableVuIds" app setting, and IsDefaultHelpReport later
 * reads that setting. Add, update and note operations go through HelpRequestDAL and
 * HelpCommentDAL, add the acting user as a watcher, and then notify the other watchers. Each
 * notification is sent in-app and also by email on a separate thread, and neither waits for the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using System.Transactions;
using ValtaTo.Utilities;
using System.Data.Common;
using Nest;
using ValtaTo.BusinessLayer;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Business class for Help Request functionality
    /// </summary>
    public class HelpRequestBL
    {
        public const string ERR_INVALID_HELPREQUEST = "Invalid HelpRequest";
        public const string ERR_HELPREQUEST_NOT_FOUND = "Help Request not found.";
        public const string ERR_INVALID_ASSIGNEE = "Invalid Assignee.";
        /// <summary>
        /// Static and shared by every caller; Initialize sets it to the local time at which startup
        /// ran.
        /// </summary>
        public static DateTime emailLastNotified;

        /// <summary>
        /// Length caps checked by validateAddHelpRequest with a strict greater-than test, so a
        /// 100-character subject passes and a 101-character one fails.
        /// </summary>
        private const int HELP_REQUEST_DESCRIPTION_MAXLENGTH = 5000;
        private const int HELP_REQUEST_SUBJECT_MAXLENGTH = 100;
        private const int HELP_REQUEST_NOTE_MAXLENGTH = 4000;

        /// <summary>
        /// A lighter check than validateAddHelpRequest: it only rejects a subject or description
        /// that is null or empty, and applies no length or whitespace rules. The request itself
        /// must not be null.
        /// </summary>
        public static bool Validate(DTO_HelpRequest request)
        {
            if (
                request.Subject.IsNullOrEmpty() ||
                request.Description.IsNullOrEmpty())
            {
                //Return false if any of the Mandatory Fields are empty
                return false;
            }
            return true;
        }

        /// <summary>
        /// Startup entry point. The synchronous part must finish before the background task runs,
        /// because the task closes over the bootstrap user found here. Failures in the synchronous
        /// part are reported and rethrown. Failures inside the task are only logged.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // Data-layer setup runs first; any exception from it, or from a later synchronous
                // step, goes to the outer catch, which reports it and rethrows it.
                HelpRequestDAL.Initialize();
                emailLastNotified = DateTime.Now;

                //The AFH project dimension is no longer used, so it is disabled.
                AppSettingBL.CheckAndUpdateAppSetting("DisableAFH", "Yes");

                // True only when AFH_Module is among the enabled features. The same flag decides
                // whether the views are built and is passed to UpdateAFHConfiguration below.
                var afhConfig = AppSettingBL.getEnabledFeatures().Contains(Helper.FoundationsFeatures.AFH_Module);

                if (afhConfig

                )
                {
                    // This user owns the dashboard and every visual unit created below. If the
                    // lookup returns null, the method throws before the task is created, so
                    // nothing is built on this startup.
                    DTO_User bootstrapUser = UserBL.GetUserByEmail("hlsysadmin@valtato.com", false);
                    if (bootstrapUser == null)
                        throw new Exception("Bootstrap User Not Found, AFH init error");


                    // The task is created unstarted and is started after the bootstrap user has
                    // been found. Initialize returns without waiting for it, so the views may
                    // appear some time after startup completes.
                    var task = new System.Threading.Tasks.Task(() =>
                    {

                        // Blocks the background task, not the caller, until the critical bootstrap
                        // step reports completion, so dashboards are only touched afterwards.
                        AppSettingBL.WaitForCriticalBootStrap();

                        // I have to put this because in devops docker instance will sink the visual unit after the task is run but before dashboard and visual
                        // units can be bootstrapped, so it will cause this whole thing to push the dashboard back at the end of hte list
                        // Seems odd, but nothing should depend on these being added quickly.
                        System.Threading.Thread.Sleep(100);

                        try
                        {
                            // Add 'Ask For Help' dashboard if it doesnt exist
                            var dbdetail = DashBoardDAL.GetDashBoardByName(Helper.DashBOardNameAFH);
                            // The dashboard is created only when a lookup by name finds nothing.
                            // That makes the step repeatable across restarts, because a second
                            // start reuses the existing dashboard.
                            if (dbdetail == null)
                            {
                                // Zero and an empty string are passed for the project-related
                                // arguments, so the dashboard is tied to no project.
                                Response_AddNewDashBoard res = DashBoardBL.AddNewDashBoard(Helper.DashBOardNameAFH, Helper.DashBOardNameAFH, 0, bootstrapUser, ""); // System, No Project Association
                                // A failed create throws inside the inner try. The inner catch
                                // then skips every visual unit and the reminder task for this run.
                                if (res.Status.OperationStatus == MessageStatus.StatusType.Success)
                                {
                                    dbdetail = DashBoardBL.GetDashBoard(res.DashBoardId, null);
                                }
                                else {
                                    throw new Exception($"Unable to create {Helper.DashBOardNameAFH} Dashboard");
                                }
                            }

                            // Add 'Help Request' VU if it doesnt exist
                            var vu = VisualUnitDAL.GetVisualUnitByName(Helper.VisualUnitNameHelpDrilldown);
                            // Each of the four blocks is keyed on a lookup by name, so only the
                            // views that are missing get created. If one block throws, the next
                            // restart retries from the first view still missing.
                            if (vu == null)
                            {

                                // Every block follows the same recipe. It creates an empty shell
                                // unit to get an id and copies that id into the save request. It
                                // then fills the measure, filter and axis lists, saves, and
                                // finally links the shell id to the dashboard.
                                Request_EditSaveVisualUnit req1 = new Request_EditSaveVisualUnit();

                                List<DTO_VisualUnitDetail> MeasureList = new List<DTO_VisualUnitDetail>();
                                DTO_VisualUnitDetail nm = new DTO_VisualUnitDetail();

                                List<DTO_VisualUnitDetail> FilterableList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> XList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> YList = new List<DTO_VisualUnitDetail>();


                                // The shell unit supplies the id that both EditSaveVisualUnit and
                                // AddVisualUnitToDashBoard use, so the saved definition and the
                                // dashboard link refer to the same unit.
                                DTO_VisualUnit shellVUData = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapUser, "");

                                req1.VisualUnitId = shellVUData.VisualUnitId;

                                req1.VisualUnit.VisualUnitId = req1.VisualUnitId;
                                req1.VisualUnit.Name = Helper.VisualUnitNameHelpRequests;
                                req1.VisualUnit.Description = "Help Requests";
                                req1.VisualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                                req1.VisualUnit.Preview = "N";
                                req1.VisualUnit.RefreshInterval = 0;
                                // Plain Private here; the other three units use Private_per_user,
                                // which pairs with their personalized user filter.
                                req1.VisualUnit.PrivacyLock = Helper.PrivacyLock.Private;
                                req1.VisualUnit.AllowDrillThru = "Y";
                                req1.VisualUnit.UserId = bootstrapUser.Id;
                                req1.VisualUnit.UpdatedByUserId = bootstrapUser.Id;
                                // dbdetail cannot be null at this point, because it was either
                                // found by name or re-read after a successful create.
                                req1.dashboardName = dbdetail.Name;

                                MeasureList = new List<DTO_VisualUnitDetail>();

                                // A single Count measure on metadata id 805 with no grouping axis
                                // produces a one-column table of counts.
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 805;
                                nm.AxisType = "M";
                                nm.AggregateFunction = Helper.HLAggregateFunction.Count;
                                nm.AggregateFunctionName = nm.AggregateFunction.ToString();
                                nm.DisplayOrder = 0;
                                nm.AxisSubType = Helper.AxisSubType.Normal;

                                MeasureList.Add(nm);

                                req1.VisualUnit.MeasureList = MeasureList;

                                FilterableList = new List<DTO_VisualUnitDetail>();
                                nm = new DTO_VisualUnitDetail();
                                // Every one of the four units carries this same filter on metadata
                                // id 807, which excludes values of Closed.
                                nm.MetaDataId = 807;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 0;
                                nm.FilterValue = "[EXCLUDE] [ANY] [Closed]";
                                // Zero is used for the list-style filters; the date-range filter
                                // in the due-date unit uses 55 instead.
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Exclude any of [Closed]";
                                FilterableList.Add(nm);
                                req1.VisualUnit.FilterableList = FilterableList;

                                // The axis lists are assigned explicitly empty rather than left at
                                // their defaults.
                                XList = new List<DTO_VisualUnitDetail>();

                                req1.VisualUnit.XAxisList = XList;

                                YList = new List<DTO_VisualUnitDetail>();

                                req1.VisualUnit.YAxisList = YList;


                                Response_EditSaveVisualUnit s1 = VisualUnitBL.EditSaveVisualUnit(req1, bootstrapUser);

                                // Links the new unit to the dashboard by the shell id. Every block
                                // passes 5 as the last argument.
                                DashBoardDAL.AddVisualUnitToDashBoard(dbdetail.DashBoardId, shellVUData.VisualUnitId, 5);

                            }

                            // Add 'Created by me' vu if it doesnt exist
                            vu = VisualUnitDAL.GetVisualUnitByName(Helper.VisualUnitNameHelpCreatedBy);
                            // Second view: counts the same 805 measure but adds a personalized
                            // filter on metadata id 815.
                            if (vu == null)
                            {

                                Request_EditSaveVisualUnit req = new Request_EditSaveVisualUnit();

                                List<DTO_VisualUnitDetail> MeasureList = new List<DTO_VisualUnitDetail>();
                                DTO_VisualUnitDetail nm = new DTO_VisualUnitDetail();

                                List<DTO_VisualUnitDetail> FilterableList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> XList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> YList = new List<DTO_VisualUnitDetail>();


                                DTO_VisualUnit shellVUData = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapUser, "");

                                req.VisualUnitId = shellVUData.VisualUnitId;

                                req.VisualUnit.VisualUnitId = req.VisualUnitId;
                                req.VisualUnit.Name = Helper.VisualUnitNameHelpCreatedBy;
                                req.VisualUnit.Description = Helper.VisualUnitNameHelpCreatedBy;
                                req.VisualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                                req.VisualUnit.Preview = "N";
                                req.VisualUnit.RefreshInterval = 0;
                                // Private_per_user, combined with the placeholder filter value
                                // below, so each user's setting supplies the 815 filter value.
                                req.VisualUnit.PrivacyLock = Helper.PrivacyLock.Private_per_user;
                                req.VisualUnit.AllowDrillThru = "Y";
                                req.VisualUnit.UserId = bootstrapUser.Id;
                                req.VisualUnit.UpdatedByUserId = bootstrapUser.Id;
                                req.dashboardName = dbdetail.Name;

                                MeasureList = new List<DTO_VisualUnitDetail>();

                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 805;
                                nm.AxisType = "M";
                                nm.AggregateFunction = Helper.HLAggregateFunction.Count;
                                nm.AggregateFunctionName = nm.AggregateFunction.ToString();
                                nm.DisplayOrder = 0;
                                nm.AxisSubType = Helper.AxisSubType.Normal;

                                MeasureList.Add(nm);

                                req.VisualUnit.MeasureList = MeasureList;

                                FilterableList = new List<DTO_VisualUnitDetail>();
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 807;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 0;
                                nm.FilterValue = "[EXCLUDE] [ANY] [Closed]";
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Exclude any of [Closed]";
                                FilterableList.Add(nm);

                                // The second filter gets DisplayOrder 1, so it is listed after the
                                // Closed exclusion, which has order 0.
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 815;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 1;
                                nm.FilterValue = "- personalized via user setting -";
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Include any of [- personalized via user setting -]";
                                FilterableList.Add(nm);

                                req.VisualUnit.FilterableList = FilterableList;

                                XList = new List<DTO_VisualUnitDetail>();

                                req.VisualUnit.XAxisList = XList;

                                YList = new List<DTO_VisualUnitDetail>();

                                req.VisualUnit.YAxisList = YList;

                                // On a non-success status this throws. The inner catch then skips
                                // the remaining views and the reminder task, although the shell
                                // unit created above already exists.
                                var createSavedGraph = VisualUnitBL.EditSaveVisualUnit(req, bootstrapUser);
                                if (createSavedGraph.Status.OperationStatus != MessageStatus.StatusType.Success)
                                {
                                    throw new Exception("Unable to save Personalized Ask For Help Visual Unit for Creator Id");
                                }
                                DashBoardDAL.AddVisualUnitToDashBoard(dbdetail.DashBoardId, shellVUData.VisualUnitId, 5);
                            }

                            // Add 'Assigned to me' vu if it doesnt exist
                            vu = VisualUnitDAL.GetVisualUnitByName(Helper.VisualUnitNameHelpAssignedTo);
                            // Third view: the same structure as the previous one, but the
                            // personalized filter is on metadata id 816.
                            if (vu == null)
                            {

                                Request_EditSaveVisualUnit req = new Request_EditSaveVisualUnit();

                                List<DTO_VisualUnitDetail> MeasureList = new List<DTO_VisualUnitDetail>();
                                DTO_VisualUnitDetail nm = new DTO_VisualUnitDetail();

                                List<DTO_VisualUnitDetail> FilterableList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> XList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> YList = new List<DTO_VisualUnitDetail>();


                                DTO_VisualUnit shellVUData = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapUser, "");

                                req.VisualUnitId = shellVUData.VisualUnitId;

                                req.VisualUnit.VisualUnitId = req.VisualUnitId;
                                req.VisualUnit.Name = Helper.VisualUnitNameHelpAssignedTo;
                                req.VisualUnit.Description = Helper.VisualUnitNameHelpAssignedTo;
                                req.VisualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                                req.VisualUnit.Preview = "N";
                                req.VisualUnit.RefreshInterval = 0;
                                req.VisualUnit.PrivacyLock = Helper.PrivacyLock.Private_per_user;
                                req.VisualUnit.AllowDrillThru = "Y";
                                req.VisualUnit.UserId = bootstrapUser.Id;
                                req.VisualUnit.UpdatedByUserId = bootstrapUser.Id;
                                req.dashboardName = dbdetail.Name;

                                MeasureList = new List<DTO_VisualUnitDetail>();

                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 805;
                                nm.AxisType = "M";
                                nm.AggregateFunction = Helper.HLAggregateFunction.Count;
                                nm.AggregateFunctionName = nm.AggregateFunction.ToString();
                                nm.DisplayOrder = 0;
                                nm.AxisSubType = Helper.AxisSubType.Normal;

                                MeasureList.Add(nm);

                                req.VisualUnit.MeasureList = MeasureList;

                                FilterableList = new List<DTO_VisualUnitDetail>();
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 807;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 0;
                                nm.FilterValue = "[EXCLUDE] [ANY] [Closed]";
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Exclude any of [Closed]";
                                FilterableList.Add(nm);

                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 816;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 1;
                                nm.FilterValue = "- personalized via user setting -";
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Include any of [- personalized via user setting -]";
                                FilterableList.Add(nm);

                                req.VisualUnit.FilterableList = FilterableList;

                                XList = new List<DTO_VisualUnitDetail>();

                                req.VisualUnit.XAxisList = XList;

                                YList = new List<DTO_VisualUnitDetail>();

                                req.VisualUnit.YAxisList = YList;

                                // Unlike the previous block, this call passes false as a third
                                // argument; the due-date block does the same.
                                var createSavedGraph = VisualUnitBL.EditSaveVisualUnit(req, bootstrapUser, false);
                                if (createSavedGraph.Status.OperationStatus != MessageStatus.StatusType.Success)
                                {
                                    throw new Exception("Unable to save Personalized Ask For Help Visual Unit for Creator Id");
                                }
                                DashBoardDAL.AddVisualUnitToDashBoard(dbdetail.DashBoardId, shellVUData.VisualUnitId, 5);
                            }

                            // Add 'Tickets Due today and tomorrow' vu if it doesnt exist
                            vu = VisualUnitDAL.GetVisualUnitByName(Helper.VisualUnitNameHelpDueDate);
                            // Fourth view: a grouped table rather than a single count, limited to
                            // a date window and personalized on 816.
                            if (vu == null)
                            {

                                Request_EditSaveVisualUnit req = new Request_EditSaveVisualUnit();

                                List<DTO_VisualUnitDetail> MeasureList = new List<DTO_VisualUnitDetail>();
                                DTO_VisualUnitDetail nm = new DTO_VisualUnitDetail();

                                List<DTO_VisualUnitDetail> FilterableList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> XList = new List<DTO_VisualUnitDetail>();
                                List<DTO_VisualUnitDetail> YList = new List<DTO_VisualUnitDetail>();


                                DTO_VisualUnit shellVUData = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapUser, "");

                                req.VisualUnitId = shellVUData.VisualUnitId;

                                req.VisualUnit.VisualUnitId = req.VisualUnitId;
                                req.VisualUnit.Name = Helper.DefaultVisualUnitNameHelpDueDateTomorrow;
                                req.VisualUnit.Description = Helper.DefaultVisualUnitNameHelpDueDateTomorrow;
                                req.VisualUnit.ViewerType = Helper.VisualUnitViewerType.Table;
                                req.VisualUnit.Preview = "N";
                                req.VisualUnit.RefreshInterval = 0;
                                req.VisualUnit.PrivacyLock = Helper.PrivacyLock.Private_per_user;
                                req.VisualUnit.AllowDrillThru = "Y";
                                req.VisualUnit.UserId = bootstrapUser.Id;
                                req.VisualUnit.UpdatedByUserId = bootstrapUser.Id;
                                req.dashboardName = dbdetail.Name;

                                MeasureList = new List<DTO_VisualUnitDetail>();

                                nm = new DTO_VisualUnitDetail();
                                nm = new DTO_VisualUnitDetail();
                                // This view counts metadata id 811, not 805 as in the other views.
                                nm.MetaDataId = 811;
                                nm.AxisType = "M";
                                nm.AggregateFunction = Helper.HLAggregateFunction.Count;
                                nm.AggregateFunctionName = nm.AggregateFunction.ToString();
                                nm.DisplayOrder = 0;
                                nm.AxisSubType = Helper.AxisSubType.Normal;

                                MeasureList.Add(nm);

                                req.VisualUnit.MeasureList = MeasureList;

                                FilterableList = new List<DTO_VisualUnitDetail>();
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 817;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 0;
                                // A date-range filter on metadata id 817. Its display text reads
                                // "from today, minus 0 days and plus 2 days", so the window runs
                                // from today through two days ahead.
                                nm.FilterValue = "[today] [0] [days] [2] [days]";
                                nm._internal_types_filterlookup = 55;
                                nm.FilterDisplayText = "from today, minus 0 days and plus 2 days";
                                FilterableList.Add(nm);


                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 816;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 1;
                                nm.FilterValue = "- personalized via user setting -";
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Include any of [- personalized via user setting -]";
                                FilterableList.Add(nm);


                                // The Closed exclusion comes last here, with DisplayOrder 2, after
                                // the date and user filters.
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 807;
                                nm.AxisType = "F";
                                nm.DisplayOrder = 2;
                                nm.FilterValue = "[EXCLUDE] [ANY] [Closed]";
                                nm._internal_types_filterlookup = 0;
                                nm.FilterDisplayText = "Exclude any of [Closed]";
                                FilterableList.Add(nm);


                                req.VisualUnit.FilterableList = FilterableList;

                                XList = new List<DTO_VisualUnitDetail>();
                                // Metadata id 805 goes on the X axis with no aggregate, so the
                                // table groups rows by that field while the measure counts 811 per
                                // group.
                                nm = new DTO_VisualUnitDetail();
                                nm.MetaDataId = 805;
                                nm.AxisType = "X";
                                nm.AggregateFunction = Helper.HLAggregateFunction.None;
                                nm.AggregateFunctionName = nm.AggregateFunction.ToString();
                                nm.DisplayOrder = 0;
                                nm.AxisSubType = Helper.AxisSubType.Normal;

                                XList.Add(nm);

                                req.VisualUnit.XAxisList = XList;

                                YList = new List<DTO_VisualUnitDetail>();

                                req.VisualUnit.YAxisList = YList;

                                // The save status is checked, and a failure throws before the
                                // dashboard link is made.
                                var createSavedGraph = VisualUnitBL.EditSaveVisualUnit(req, bootstrapUser, false);
                                if (createSavedGraph.Status.OperationStatus != MessageStatus.StatusType.Success)
                                {
                                    throw new Exception("Unable to save Personalized Tickets due todayand tomorrow,");
                                }
                                DashBoardDAL.AddVisualUnitToDashBoard(dbdetail.DashBoardId, shellVUData.VisualUnitId, 5);

                                // Re-reads the view so that vu refers to the unit just created.
                                // When this block was skipped, vu already holds the result of the
                                // lookup made just before it.
                                vu = VisualUnitDAL.GetVisualUnitByName(Helper.VisualUnitNameHelpDueDate);
                            }

                            #region daily report emails
                            // Subscribe everyone to tickets with due date within 48 hours.
                            var reminderTask = new System.Threading.Tasks.Task(() => AddHelpReportReminderToDailyEmails(vu));
                            // Started without being awaited. The reminder method catches its own
                            // exceptions, so failures there never reach this task.
                            reminderTask.Start();
                        }
                        catch (Exception ex)
                        {
                            // Logs the message and stack trace and then reports the error without
                            // rethrowing, so background failures are never seen by the caller of
                            // Initialize.
                            TracerHelper.Error($"AFH Initialization Error: {ex.Message} {ex.StackTrace}", "Platform", "Initialize");
                            ErrorHandler.AppHandleError(ex, "Bootstrap User");
                        }
                        #endregion
                        //Fetch immutable vu ids
                        FetchImmutableVuIds();
                    }
                    );
                    task.Start();
                    // This is where the config file (if server config) will update the Help_Server_Configuration view.  
                    // We can expand this mechanism as needed to update additional behaviors in the shared schema/table structure.
                    SchemaInitDAL.UpdateAFHConfiguration(afhConfig);
                }
                else {
                    //we need to make sure there is no AFH - Project dimension anymore, even if somwhow some other process has created it somewhere.
                    AppDimensionBL.DisableDimension("AFH - Project");
                }
            }
            catch (Exception ex)
            {
                // The exception is reported and then rethrown, so a failure in the synchronous
                // startup steps still propagates to the caller.
                ErrorHandler.AppHandleError(ex, "exception in HelpRequestBL Initialize: ");
                throw ex;
            }

        }
        // Fetch all visual units that are not editable and update the app setting "ImmutableVuIds"
        private static void FetchImmutableVuIds()
        {
            // The raw text is kept so that the final serialized value can be compared against
            // exactly what was stored.
            var oldValue = ((string)AppSettingBL.GetAppSettingValue("ImmutableVuIds", @"{""ImmutableVuIds"":[]}", false));

            DTO_ImmutableVuIds dtoImmutableVuIds = GetValueOfImmutableVuIdAppSetting();

            // A null result from deserialization skips the merge and the write completely.
            if (dtoImmutableVuIds != null)
            {
                // New ids are appended in this order, after any ids already stored, and the
                // existing entries are kept.
                CheckAndAddedInImmutableList(Helper.VisualUnitNameHelpRequests, dtoImmutableVuIds);
                CheckAndAddedInImmutableList(Helper.VisualUnitNameHelpAssignedTo, dtoImmutableVuIds);
                CheckAndAddedInImmutableList(Helper.VisualUnitNameHelpCreatedBy, dtoImmutableVuIds);
                CheckAndAddedInImmutableList(Helper.VisualUnitNameHelpDueDate, dtoImmutableVuIds);
                var newValue = Newtonsoft.Json.JsonConvert.SerializeObject(dtoImmutableVuIds);
                if (oldValue != newValue)
                    Foundations.CommonPlatform.DataLayer.AppSettingDAL.CheckAndUpdateAppSetting("ImmutableVuIds", newValue);
            }
        }
        //Get "ImmutableVuIds" app settings value
        private static DTO_ImmutableVuIds GetValueOfImmutableVuIdAppSetting()
        {
            // When the setting is absent, this default JSON yields an empty id list, not null.
            var immutableVUidsString = ((string)AppSettingBL.GetAppSettingValue("ImmutableVuIds", @"{""ImmutableVuIds"":[]}", false));
            // Deserialized with Json.NET on every call, so each call returns a new object that
            // shares no state with earlier results.
            DTO_ImmutableVuIds dtoImmutableVuIds = Newtonsoft.Json.JsonConvert.DeserializeObject<DTO_ImmutableVuIds>(immutableVUidsString);
            return dtoImmutableVuIds;
        }
        //Check for availability of visual unit in app setting "ImmutableVuIds" and add if it is missing
        private static void CheckAndAddedInImmutableList(string vName, DTO_ImmutableVuIds dtoImmutableVuIds)
        {
            // A view that does not exist is skipped, and the Contains check keeps duplicates out
            // when the method runs again on a later startup.
            var vu = VisualUnitDAL.GetVisualUnitByName(vName);
            if (vu != null && !dtoImmutableVuIds.ImmutableVuIds.Contains(vu.VisualUnitId))
                dtoImmutableVuIds.ImmutableVuIds.Add(vu.VisualUnitId);
        }

        /// <summary>
        /// Gets default help report ids.
        /// </summary>
        /// <returns><c>true</c> if this instance is default help report the specified vuid; otherwise, <c>false</c>.</returns>
        /// <param name="vuid">Vuid.</param>
        public static bool IsDefaultHelpReport(int vuid)
        {
            // Reads the setting on every call without caching, so an id added by
            // FetchImmutableVuIds is recognized on the next call.
            List<int> defaultHelpReportIds = GetDefaultHelpReportIds();
            bool result = false;
            if (defaultHelpReportIds != null)
            {
                result = defaultHelpReportIds.Contains(vuid);
            }
            return result;
        }

        /// <summary>
        /// Gets default Help report ids.
        /// </summary>
        /// <returns>The default help report ids.</returns>
        public static List<int> GetDefaultHelpReportIds()
        {

            // Falls back to a new empty list when deserialization yields null, so callers always
            // receive a list object.
            DTO_ImmutableVuIds dtoImmutableVuIds = GetValueOfImmutableVuIdAppSetting();
            return dtoImmutableVuIds != null ? dtoImmutableVuIds.ImmutableVuIds : new List<int>();
        }

        /// <summary>
        /// Creates the help notifications.
        /// </summary>
        /// <returns><c>true</c>, if help notifications was created, <c>false</c> otherwise.</returns>
        /// <param name="notification">Notification.</param>
        /// <param name="user">User.</param>
        private static bool CreateHelpNotifications(DTO_NewNotification notification, DTO_User user, string emailBody, string emailSubject)
        {
            // Fills in the common fields, saves the in-app notification, and then sends the email
            // on its own thread. Callers reuse one notification object across recipients, so each
            // call overwrites its timestamps and expiry. The method returns true whenever
            // CreateNotification returns without throwing, and it does not wait for the email.
            var res = false;
            notification.CreatedOn = DateTime.Now;
            notification.RecipientType = Helper.NotificationRecipientType.User;
            notification.UpdatedOn = notification.CreatedOn;
            // Expiry is seven days after creation; for example, a notification created at 10:00 on
            // the 1st expires at 10:00 on the 8th.
            notification.ExpiredBy = notification.CreatedOn.AddDays(7);
            // IncludeInEmail is set to 'N' while the email for this event is sent directly by the
            // thread below.
            notification.IncludeInEmail = Helper.ConvertToString('N');
            notification.Action = Helper.NotificationAction.Comment;
            notification.ObjectType = notification.ObjectType;
            notification.ObjectId = notification.ObjectId;
            notification.IssuerId = notification.IssuerId;
            notification.IssuerName = notification.IssuerName;
            notification.RecipientId = notification.RecipientId;
            notification.Message = notification.Message;

            // A new NotificationBL_New instance is made for each call, and CreateNotification is
            // an instance method on it.
            NotificationBL_New nFY = new NotificationBL_New();
            nFY.CreateNotification(notification);

            res = true;
            //events to email
            var tEmail = new System.Threading.Thread(() => NotificationBL_New.sendEmailNotification(user.Id, new List<string> { emailBody }, emailSubject));
            tEmail.Start();

            return res;
        }
        /// <summary>
        /// Adds the help request.
        /// </summary>
        /// <returns>The help request.</returns>
        /// <param name="request">Request.</param>
        public static Response_HelpRequest AddHelpRequest(DTO_HelpRequest request, DTO_User user)
        {
            // Copies only the chosen fields into a fresh DTO, so the status, assignee and
            // functional area supplied by the caller are ignored. Status is forced to Open,
            // functional area to -1, and a new GUID and the current time are stamped. The caller
            // gets back the new id only when validation passes.
            Response_HelpRequest resp = new Response_HelpRequest();
            DTO_HelpRequest newRequest = new DTO_HelpRequest();
            var helpRequestId = 0;
            newRequest.priority = (Helper.RequestPriority)(-1);

            // The GUID is generated here and stored in string form on the new request.
            Guid helpRequestGuid = Guid.NewGuid();
            newRequest.CurrTime = DateTime.Now;
            newRequest.Description = request.Description;
            newRequest.Subject = request.Subject;
            newRequest.CreatorId = request.CreatorId;
            newRequest.functionalArea = -1;
            newRequest.status = (int)Helper.HelpRequestStatus.Open;

            newRequest.priority = request.priority;
            newRequest.typeOfRequest = request.typeOfRequest;
            newRequest.helpRequestGuid = helpRequestGuid.ToString();
            newRequest.attachmentGuids = request.attachmentGuids;
            newRequest.attachmentNotes = request.attachmentNotes;

            //Validate Help Request parameters
            ValidationResults vr = validateAddHelpRequest(newRequest);
            if (vr.IsValid)
            {
                // The DAL returns the new id, and the acting user, not request.CreatorId, is
                // registered as the first watcher. That makes them a recipient of later update
                // notifications.
                helpRequestId = HelpRequestDAL.AddHelpRequest(newRequest, user);
                resp.HelpRequestId = helpRequestId;
                HelpRequestDAL.addHelpRequestWatcher(helpRequestId, user.Id);
                resp.Status.OperationStatus = MessageStatus.StatusType.Success;
            }
            else
            { // Report all validation errors to the caller.
                // When validation fails, nothing is written, HelpRequestId stays 0 and the status
                // keeps its default value. The caller receives every validation message at once.
                resp.MessageResults = MessageResults.Populate(vr).Values.ToList();
            }
            // Logged for valid and invalid input alike; the DTO is inserted into the text through
            // its ToString.
            TracerHelper.Info($"Adding a request{request}","Platform", "AddHelpRequest");
            if (vr.IsValid)
                resp.Status.OperationStatus = MessageStatus.StatusType.Success;
            return resp;
        }

        /// <summary>
        /// Validates the add help request.
        /// </summary>
        /// <returns><c>true</c>, if add help request was validated, <c>false</c> otherwise.</returns>
        /// <param name="hr">Hr.</param>
        private static ValidationResults validateAddHelpRequest(DTO_HelpRequest hr)
        {
            ValidationResults vr = new ValidationResults();
            // The length check is reached only when the subject is non-empty, so an empty subject
            // yields one message, not two.
            if (String.IsNullOrEmpty(hr.Subject))
            {
                vr.AddResult(new ValidationResult("Subject cannot be empty.", null, "HelpRequest", "HelpRequest", null));
            }
            else if (hr.Subject.Length > HELP_REQUEST_SUBJECT_MAXLENGTH)
            {
                vr.AddResult(new ValidationResult("Subject cannot be more than 100 characters.", null, "HelpRequest", "HelpRequest", null));
            }
            if (String.IsNullOrEmpty(hr.Description))
            {
                vr.AddResult(new ValidationResult("Description cannot be empty.", null, "HelpRequest", "HelpRequest", null));
            }
            else if (hr.Description.Length > HELP_REQUEST_DESCRIPTION_MAXLENGTH)
            {
                vr.AddResult(new ValidationResult("Description cannot be 5000 characters", null, "HelpRequest", "HelpRequest", null));
            }
            // The whitespace checks are guarded separately by IsNullOrEmpty, so they add a message
            // even when the length check has already failed.
            if (!String.IsNullOrEmpty(hr.Subject) && (hr.Subject.StartsWith(" ") || hr.Subject.EndsWith(" ")))
            {
                vr.AddResult(new ValidationResult("Subject should not contain leading or trailing spaces", null, "HelpRequest", "HelpRequest", null));
            }
            if (!String.IsNullOrEmpty(hr.Description) && (hr.Description.StartsWith(" ") || hr.Description.EndsWith(" ")))
            {
                vr.AddResult(new ValidationResult("Description should not contain leading or trailing spaces", null, "HelpRequest", "HelpRequest", null));
            }
            return vr;
        }

        public static List<int> getAssignableUsers(DTO_User uc)
        {
            // Get all the UPDATE_GROUP users on the whole platform (Get CachedUsersList_WithAppAccess does not give the permissions per user)
            var updateGrpUsers = UserBL.GetUsers_SecurityCode(Helper.HLOperation.DIRECT_GROUP_MODIFICATION, true, "APPROVED", true);
            if (updateGrpUsers == null)
            {
                return new List<int>();
            }
            else
            {
                // Distinct removes any repeated ids, so each user appears once; a null result from
                // the lookup becomes an empty list instead.
                return updateGrpUsers.Select(x => x.Id).Distinct().ToList();
            }
        }
        /// <summary>
        /// Updates the help request.
        /// </summary>
        /// <returns>The help request.</returns>
        /// <param name="hr">Hr.</param>
        public static DTO_HelpRequest UpdateHelpRequest(DTO_HelpRequest hr, DTO_User user)
        {
            var resp = false;
            DTO_HelpRequest processedHR = new DTO_HelpRequest();
            DTO_HelpRequest oldhelpreq = new DTO_HelpRequest();
            oldhelpreq = HelpRequestDAL.GetSingularHelpRequest(hr.Id, user); //calling this method to track updates
            processedHR.status = hr.status;
            // CreatorId is set to the updating user.
            // compareFieldsAndGetHelpRequestTransactionItems passes currentRequest.CreatorId into
            // every log item, so each change is attributed to the person who made it.
            processedHR.CreatorId = user.Id;
            processedHR.Id = hr.Id;
            processedHR.functionalArea = hr.functionalArea;
            processedHR.actualCompletionDate = hr.actualCompletionDate;
            processedHR.assignedTo = hr.assignedTo;
            processedHR.Subject = hr.Subject;
            processedHR.Description = hr.Description;
            processedHR.priority = hr.priority;
            processedHR.typeOfRequest = hr.typeOfRequest;
            processedHR.estimatedCompletion = hr.estimatedCompletion;
            processedHR.estimatedHours = hr.estimatedHours;
            processedHR.percentage_completion = hr.percentage_completion;
            processedHR.actual_hours = hr.actual_hours;
            // Used only to return the assignee's name. The null-conditional access leaves
            // FirstName and LastName null when the id does not resolve to a user.
            DTO_User assignedUser = UserBL.GetUserById(hr.assignedTo);
            processedHR.FirstName = assignedUser?.FirstName;
            processedHR.LastName = assignedUser?.LastName;

            //Validate Add Help Request
            ValidationResults vr = validateAddHelpRequest(hr);
            if (vr.IsValid)
            {
                resp = HelpRequestDAL.UpdateHelpRequest(processedHR, user);
                // The diff is taken only after the write, comparing the new values against the
                // snapshot read at the top, and each changed field is logged as a separate
                // transaction.
                var hrModifications = compareFieldsAndGetHelpRequestTransactionItems(processedHR, oldhelpreq);
                foreach (var x in hrModifications)
                {
                    HelpRequestDAL.LogTransaction(x);

                }
                // An update that changes none of the compared fields adds no watchers and sends no
                // notifications.
                if (hrModifications.Count > 0)
                {
                    HelpRequestDAL.addHelpRequestWatcher(hr.Id, user.Id);
                    // The assignee is added as a watcher before notifications are built, so
                    // getWatchingUsers includes them and the assignment message can reach them.
                    HelpRequestDAL.addHelpRequestWatcher(hr.Id, hr.assignedTo);
                    createNotificationsAndSendEmails(hr, oldhelpreq, processedHR, hrModifications, user);

                }
            }
            else
            {
                // On invalid input nothing is written, and the messages travel back on the
                // returned DTO rather than on a response object.
                processedHR.MessageResults = MessageResults.Populate(vr).Values.ToList();
            }

            TracerHelper.Info("updated help request" + hr.Id.ToString(), "Platform", "UpdateHelpRequest");
            return processedHR;
        }

        /// <summary>
        /// Unfollow the specified help request and userId.
        /// </summary>
        /// <returns>The help request.</returns>
        /// <param name="requestId.">requestId.</param>
        /// <param name="userId">userId.</param>
        public static Boolean UnFollowHelpRequest(int requestId, int userId)
        {
            // Passes the DAL's boolean result straight through.
            Boolean resp = HelpRequestDAL.deleteHelpRequestWatcher(requestId, userId);
            return resp;
        }

        /// <summary>
        /// Follows the help request.
        /// </summary>
        /// <returns>The help request.</returns>
        /// <param name="requestId">requestId.</param>
        /// <param name="userId">userId.</param>
        public static Boolean FollowHelpRequest(int requestId, int userId)
        {
            // True only when the DAL reports a positive count; zero or less returns false.
            int numResult = HelpRequestDAL.addHelpRequestWatcher(requestId, userId);
            if (numResult > 0)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Creates the notifications for the users that are watching
        /// the ticket are created and the emails are sent to them.
        /// The notifications are sent to:
        ///     1) the user the request is assigned to. 
        ///     2) the ticket creator
        ///     3) any other user following the ticket.
        /// </summary>
        /// <returns><c>void</c></returns>
        /// <param name="hr">new help request data.</param>
        /// <param name="oldhelpreq">old help request data before update.</param>
        /// <param name="processedHR">help request data after updation.</param>
        /// <param name="hrModifications">Changes in the helprequest.</param>
        /// <param name="user">User.</param>
        public static void createNotificationsAndSendEmails(DTO_HelpRequest hr, DTO_HelpRequest oldhelpreq, DTO_HelpRequest processedHR, List<DTO_HelpRequestTransactionLogItem> hrModifications, DTO_User user)
        {
            // One notification object is built here and mutated for each recipient, so RecipientId
            // and Message must be set before every call to CreateHelpNotifications.
            DTO_NewNotification notification = new DTO_NewNotification();
            notification.IssuerId = user.Id; //issuer is the one who is updating the ticket
            notification.IssuerName = user.FullName;
            notification.ObjectType = Helper.NotificationObjectType.Help_Request;
            notification.ObjectId = hr.Id;

            DTO_User oldhelpreqCreator = UserBL.GetUserById(oldhelpreq.CreatorId);
            DTO_User oldhelpReqAssignee = UserBL.GetUserById(oldhelpreq.assignedTo);
            // Writes the old assignee's name into the caller's oldhelpreq object, which is mutated
            // as a side effect.
            oldhelpreq.FirstName = oldhelpReqAssignee?.FirstName;
            oldhelpreq.LastName = oldhelpReqAssignee?.LastName;

            var emailSubject = " ";

            var assigneeUser = UserDAL.GetUserInfo(hr.assignedTo, false, true);

            // Builds an HTML table with one row per change, showing the old value struck through
            // and the new value highlighted. A value longer than 50 characters is cut to its first
            // 50 plus "...", so an 80-character description shows 53 characters. All user-supplied
            // text is HTML-encoded. oldData and newData must not be null; the compare method
            // substitutes "" for missing values.
            var emailBody = $@"<div>Following updates were made to the ticket at {DateTime.Now.ToString()}</div><table cellspacing='0'><tr><td><span style='color:#707070'>Updated by: </span></td><td>" + System.Net.WebUtility.HtmlEncode(user.FullName) + @"</td></tr>" + String.Join("", hrModifications.ConvertAll(x => $@"<tr><td><span style='color:#707070'>{System.Net.WebUtility.HtmlEncode(x.field)}:</span></td><td><span style='background-color: #ffe7e7;text-decoration:line-through;'>" + System.Net.WebUtility.HtmlEncode(x.oldData.Length > 50 ? x.oldData.Substring(0, 50) + "..." : x.oldData) + "</span><span style='background-color: #ddfade;'>" + System.Net.WebUtility.HtmlEncode(x.newData.Length > 50 ? x.newData.Substring(0, 50) + "..." : x.newData) + "</span></td></tr>")) + @"</table>";
            var inAppMessage = $"Ticket {hr.Id} was updated - {hr.Subject}";
            // Used both as the email subject and as the in-app message for ordinary watchers.
            emailSubject = $"[Priority: {hr.priority}] Ticket {hr.Id} was updated - {hr.Subject}";

            //if the assignee has changed, have a separate notification only for the assignee
            //instead of having that inside "Watchers" loop (even though they are likely to be watchers)
            //Any users added to watchers should also be notified about it since they could be not watching or could be watchers

            var watchingUserIds = HelpRequestDAL.getWatchingUsers(hr.Id);

            foreach (int id in watchingUserIds)    //Send notificaitons to all the users that are watching the ticket
            {
                // The user making the update is skipped, so they get no notification of their own
                // change.
                if (user.Id != id)  //don't send notification to the user that is updating because he knows he updated
                {
                    //Handle notification to the assignee seperately
                    if (assigneeUser != null && id == assigneeUser.Id && assigneeUser.Id != oldhelpreq.assignedTo)
                    {
                        var wMsg = $"[Priority: {hr.priority}] Ticket {hr.Id} was assigned to {assigneeUser.FullName} - {hr.Subject}";

                        notification.RecipientId = assigneeUser.Id;
                        notification.Message = wMsg;
                        CreateHelpNotifications(notification, assigneeUser, emailBody, wMsg);

                    }
                    else
                    {
                        // Watcher ids that no longer resolve to a user are skipped silently.
                        var user_follow = UserBL.GetUserById(id);
                        if (user_follow != null)
                        {
                            notification.RecipientId = id;
                            notification.Message = emailSubject;
                            CreateHelpNotifications(notification, user_follow, emailBody, emailSubject);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Gets the help request by identifier.
        /// </summary>
        /// <returns>The help request by identifier.</returns>
        /// <param name="Id">Identifier.</param>
        /// <param name="userContext">User context.</param>
        public static Response_GetSingleHelpRequest GetHelpRequestById(int Id, DTO_User userContext)
        {
            // Status is Error only when the DAL returns null for the id and user context;
            // otherwise it is Success.
            Response_GetSingleHelpRequest resp = new Response_GetSingleHelpRequest();

            resp.HelpRequestData = HelpRequestDAL.GetSingularHelpRequest(Id, userContext);
            if (resp.HelpRequestData == null)
            {
                resp.Status.OperationStatus = MessageStatus.StatusType.Error;
            }
            else
            {
                resp.Status.OperationStatus = MessageStatus.StatusType.Success;
            }

            return resp;
        }

        /// <summary>
        /// Gets the help request data with notes.
        /// </summary>
        /// <returns>The help request data with notes.</returns>
        /// <param name="request">Request.</param>
        /// <param name="userContext">User context.</param>
        public static Response_GetSingleHelpRequest GetHelpRequestDataWithNotes(Request_GetSingleHelpRequest request, DTO_User userContext)
        {
            // Reports Success whether or not the DAL returned a record, and only the request
            // record itself is fetched here.
            Response_GetSingleHelpRequest resp = new Response_GetSingleHelpRequest();
            resp.HelpRequestData = HelpRequestDAL.GetSingularHelpRequest(request.Id, userContext);

            resp.Status.OperationStatus = MessageStatus.StatusType.Success;

            return resp;
        }

        public static Response_GetHelpRequestNotes GetHelpRequestNotes(Request_GetHelpRequestNotes request, DTO_User userContext)
        {
            Response_GetHelpRequestNotes resp = new Response_GetHelpRequestNotes();
            // The comment DTO only carries the request id into the DAL call.
            DTO_HelpComment help = new DTO_HelpComment();
            help.HelpRequestId = request.HelpRequestId;
            resp.HelpRequestNotes = HelpCommentDAL.GetHelpRequestNotes(help.HelpRequestId, userContext);
            resp.Status.OperationStatus = MessageStatus.StatusType.Success;
            return resp;
        }

        /// <summary>
        /// Adds the new help request note.
        /// </summary>
        /// <returns>The new help request note.</returns>
        /// <param name="request">Request.</param>
        /// <param name="userContext">User context.</param>
        public static Response_AddNewHelpRequestNote AddNewHelpRequestNote(Request_AddNewHelpRequestNote request, DTO_User userContext)
        {
            // Saves a note or attachment note, makes the author a watcher, and then notifies
            // others. The creator is notified unless they wrote the note. Other watchers are
            // notified only when the request has an assignee who is not the author.
            Response_AddNewHelpRequestNote resp = new Response_AddNewHelpRequestNote();
            bool isNote = false;

            DTO_HelpRequest help = HelpRequestDAL.GetSingularHelpRequest(request.HelpRequestId, userContext);
            // isNote is true only when the request exists and has a positive assignee id; it gates
            // the watcher notifications further down.
            if (help != null && help.assignedTo > 0) { isNote = true; }
            // For an unknown request nothing is saved or sent, and the response keeps its default
            // status.
            if (help != null)
            {
                DateTime currTime = DateTime.Now;

                DTO_HelpComment comment = new DTO_HelpComment();
                int helpCommentMId = 0;
                string noteGuid = "";
                comment.UserId = userContext.Id;
                // The note text is trimmed before saving, so request.Note must not be null even
                // for attachment notes.
                comment.Note = request.Note.Trim();
                comment.Deleted = false;
                comment.CreatedOn = currTime;
                comment.LastUpdatedOn = currTime;
                comment.noteType = request.noteType;
                comment.ALObjectId = request.ALObjectId;
                // Both branches save the comment through the same DAL call. The attachment branch
                // assigns ALObjectId again before saving.
                if (request.noteType != Helper.NoteType.Attachment)
                {
                    comment.HelpRequestId = request.HelpRequestId;
                    comment.noteData = HelpCommentDAL.CreateNewHelpRequestComment(comment, userContext);
                    helpCommentMId = comment.noteData.Id;
                    noteGuid = comment.noteData.NoteGuid;


                }
                else
                {
                    comment.HelpRequestId = request.HelpRequestId;
                    comment.ALObjectId = request.ALObjectId;
                    comment.noteData = HelpCommentDAL.CreateNewHelpRequestComment(comment, userContext);
                    helpCommentMId = comment.noteData.Id;
                    noteGuid = comment.noteData.NoteGuid;

                }

                // The author becomes a watcher, so they will hear about later updates to the
                // ticket.
                HelpRequestDAL.addHelpRequestWatcher(help.Id, userContext.Id);
                resp.Status.OperationStatus = MessageStatus.StatusType.Success;
                // The comment id and GUID are returned only when the save produced a positive id.
                if (helpCommentMId > 0)
                {

                    resp.HelpCommentId = helpCommentMId;
                    resp.NoteGuid = noteGuid;

                }
                string bodyMessage = "";
                // Mentions an attachment when ALObjectId has a value; otherwise it includes the
                // trimmed note text.
                bodyMessage = $"{userContext.FullName} added a note for help request {help.Id}." + (request.ALObjectId.HasValue ? "as Attachment." : $"Note : {request.Note.Trim()}.");
                //send notification to Help Request creator. Applies to both notes and attachments
                if (help.CreatorId != userContext.Id)
                {
                    DTO_User creator = UserBL.GetUserById(help.CreatorId);
                    DTO_NewNotification notification = new DTO_NewNotification();
                    notification.IssuerId = userContext.Id;
                    notification.IssuerName = userContext.FullName;
                    notification.ObjectType = Helper.NotificationObjectType.Help_Comment;
                    notification.ObjectId = helpCommentMId;
                    notification.RecipientId = help.CreatorId;
                    notification.Message = bodyMessage;

                    CreateHelpNotifications(notification, creator, System.Net.WebUtility.HtmlEncode(bodyMessage), $"[Priority: {help.priority}] Ticket {help.Id} was updated - {help.Subject}");

                    TracerHelper.Info("Sent email notification for new note " + notification, "Platform", "AddNewHelpRequestNote");

                }
                //use the same emailbody if the notification type is same as above
                var emailBody = "";
                var logMessage = "{0} added a note for help request {1}. Note Id: {2}  Note: {3}";
                // For example, this produces "Ann added a note for help request 42. Note Id: 7
                // Note: text", which is HTML-encoded before being sent as an email body.
                emailBody = string.Format(logMessage, userContext.FullName, help.Id, helpCommentMId, comment.Note);
                if (isNote)
                {
                    var assigneeUser = UserDAL.GetUserInfo(help.assignedTo, false, true);
                    // When the assignee writes the note themselves, this whole block is skipped,
                    // so watchers other than the creator are not told about it.
                    if (assigneeUser.Id != userContext.Id)
                    {
                        DTO_NewNotification notification = new DTO_NewNotification();
                        notification.IssuerId = userContext.Id;
                        notification.IssuerName = userContext.FullName;
                        notification.ObjectType = Helper.NotificationObjectType.Help_Comment;
                        notification.ObjectId = helpCommentMId;
                        foreach (var id in HelpRequestDAL.getWatchingUsers(request.HelpRequestId))
                        {
                            var user = UserDAL.GetUserInfo(id, false, true);
                            // The author is skipped, and so is the creator, who was already
                            // notified above; this avoids a duplicate notification.
                            if (id != userContext.Id && help.CreatorId != id)
                            {
                                notification.RecipientId = id;
                                notification.Message = emailBody;

                                CreateHelpNotifications(notification, user, System.Net.WebUtility.HtmlEncode(emailBody), $"[Priority: {help.priority}] Ticket {help.Id} was updated - {help.Subject}");
                            }
                        }
                        TracerHelper.Info("Sent email notification for new note " + notification, "Platform", "AddNewHelpRequestNote");
                        TracerHelper.Info("added help request note" + comment.Id.ToString(), "Platform", "AddNewHelpRequestNote");
                    }
                }
            }

            TracerHelper.Info("Adding help note for the help request - " + request.HelpRequestId.ToString(), "Platform", "AddNewHelpRequestNote");
            return resp;
        }

        /// <summary>
        /// Deletes the help request note.
        /// </summary>
        /// <returns>The help request note.</returns>
        /// <param name="request">Request.</param>
        /// <param name="userContext">User context.</param>
        public static Response_DeleteHelpNote DeleteHelpRequestNote(Request_DeleteHelpNote request, DTO_User userContext)
        {
            // Deletes by GUID when one is supplied and by numeric id otherwise. In either case it
            // reloads the remaining notes and returns their count.
            Response_DeleteHelpNote resp = new Response_DeleteHelpNote();
            DTO_User currUser = userContext;

            if (request.NoteGuid != null)
            {                                               //delete it here
                // Any deletion count of one or more counts as success; zero leaves the default
                // status.
                if (HelpCommentDAL.DeleteHelpRequestNote(request.HelpRequestId, request.NoteGuid, userContext) >= 1)
                {
                    // The note type is looked up after the deletion. For an attachment, the stored
                    // object with the same GUID is also removed, which requires NoteGuid to be a
                    // valid GUID string for Guid.Parse.
                    var NoteType = HelpCommentDAL.CheckNoteType(request.NoteGuid);
                    if (NoteType.Equals("attachment"))
                    {
                        DTO_ObjectStorageAbstraction objAbs = new DTO_ObjectStorageAbstraction();
                        objAbs.guid = Guid.Parse(request.NoteGuid);
                        AbstractionBL.DeleteObject(objAbs);
                    }
                    resp.Status.OperationStatus = MessageStatus.StatusType.Success;
                }
            }
            else
            {
                if (HelpCommentDAL.DeleteHelpRequestNote(request.HelpRequestId, request.NoteId, userContext) >= 1)
                    resp.Status.OperationStatus = MessageStatus.StatusType.Success;
            }
            //Return new updated list of Notes

            List<DTO_HelpComment> helpCommentsList = HelpCommentDAL.GetHelpRequestNotes(request.HelpRequestId, currUser);
            if (helpCommentsList != null)
            {
                resp.NotesCount = helpCommentsList.Count;
            }
            return resp;
        }

        /// <summary>
        /// Compares the fields and get help request transaction items.
        /// </summary>
        /// <returns>The fields and get help request transaction items.</returns>
        /// <param name="currentRequest">Current request.</param>
        /// <param name="otherRequest">Other request.</param>
        private static List<DTO_HelpRequestTransactionLogItem> compareFieldsAndGetHelpRequestTransactionItems(DTO_HelpRequest currentRequest, DTO_HelpRequest otherRequest)
        {
            // Compares eight fields in a fixed order, which is also the order of the log entries
            // and email rows: Assignee, Priority, Subject, Description, Actual Completion Date,
            // Due Date, Estimated Efforts and Percentage Completed. A change to any other field,
            // such as status, produces no item and therefore no watcher update or notification.
            List<DTO_HelpRequestTransactionLogItem> hrModifications = new List<DTO_HelpRequestTransactionLogItem>();


            if (currentRequest.assignedTo != otherRequest.assignedTo)
            {
                var prevAssignee = UserBL.GetUserById(otherRequest.assignedTo);
                var newAssignee = UserBL.GetUserById(currentRequest.assignedTo);
                // Assignee ids of 0 or less are shown as an empty string; positive ids are shown
                // as the user's full name.
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Assignee", otherRequest.assignedTo > 0 ? prevAssignee.FullName : "", currentRequest.assignedTo > 0 ? newAssignee.FullName : ""));

            }

            if (currentRequest.priority != otherRequest.priority)
            {
                // Priorities are compared as enum values and logged by name with underscores
                // removed.
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Priority", otherRequest.priority.ToString().Replace("_", ""), currentRequest.priority.ToString().Replace("_", "")));
            }

            if (currentRequest.Subject != otherRequest.Subject)
            {
                // Null or empty subjects are logged as "", so every item's old and new text is
                // non-null for the email builder.
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Subject", otherRequest.Subject.IsNullOrEmpty() ? "" : otherRequest.Subject, currentRequest.Subject.IsNullOrEmpty() ? "" : currentRequest.Subject));
            }

            if (currentRequest.Description != otherRequest.Description)
            {
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Description", !otherRequest.Description.IsNullOrEmpty() ? otherRequest.Description : "", !currentRequest.Description.IsNullOrEmpty() ? currentRequest.Description : ""));
            }

            if (currentRequest.actualCompletionDate != otherRequest.actualCompletionDate)
            {
                // Nullable dates are compared by value. A missing date is logged as "", and a
                // present one is formatted with the default DateTime ToString.
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Actual Completion Date", otherRequest.actualCompletionDate != null ? otherRequest.actualCompletionDate.Value.ToString() : "", currentRequest.actualCompletionDate != null ? currentRequest.actualCompletionDate.Value.ToString() : ""));
            }

            if (currentRequest.estimatedCompletion != otherRequest.estimatedCompletion) //estimatedCompletion is nullable
            {
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Due Date", otherRequest.estimatedCompletion != null ? otherRequest.estimatedCompletion.Value.ToString() : "", currentRequest.estimatedCompletion != null ? currentRequest.estimatedCompletion.Value.ToString() : ""));
            }

            if (currentRequest.estimatedHours != otherRequest.estimatedHours)
            {
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Estimated Efforts (in hours)", otherRequest.estimatedHours != null ? otherRequest.estimatedHours.Value.ToString() : "", currentRequest.estimatedHours != null ? currentRequest.estimatedHours.Value.ToString() : ""));
            }

            if (currentRequest.percentage_completion != otherRequest.percentage_completion)
            {
                hrModifications.Add(new DTO_HelpRequestTransactionLogItem(currentRequest.Id, currentRequest.CreatorId, "edited a help request", null, "Percentage Completed", otherRequest.percentage_completion.ToString(), currentRequest.percentage_completion.ToString()));
            }

            return hrModifications;
        }

        /// <summary>
        /// Adds the help report reminder to daily emails.
        /// </summary>
        /// <param name="vu">Vu.</param>
        private static System.Threading.Tasks.Task AddHelpReportReminderToDailyEmails(DTO_VisualUnit vu)
        {
            try
            {
                var isEnabled = (string)AppSettingBL.GetAppSettingValue("AddHelpNotificationReport", "no", false);

                if (Helper.ConvertToBool(isEnabled))
                {
                    var users = (UserBL.GetApprovedUsersList());
                    // An exception for one user ends the loop, so later users are not updated on
                    // that run; the error is reported by the catch below.
                    foreach (DTO_User user in users)
                    {
                        if (user != null)
                        {
                            // No need to worry about perms here - the report will only be shown if they can see
                            bool setSettings = VisualUnitBL.UpdateUserVisualUnitSettings(vu, null, null, null, user, "D");

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "exception in AddHelpReport Task: ");
            }
            // The returned task is already complete and carries the string "added" as its result.
            return System.Threading.Tasks.Task.FromResult("added");
        }

        /// <summary>
        /// Returns the help-requests view, its detail rows and the dashboard together. When the
        /// view is not found, the object comes back with all three left unset.
        /// </summary>
        public static HelpRequestVUDetails getHelpRequestVUDetail()
        {
            HelpRequestVUDetails helpRequestVUDetails = new HelpRequestVUDetails();

            DTO_VisualUnit vu = VisualUnitBL.GetVisualUnit(Helper.VisualUnitNameHelpRequests);
            if (vu != null)
            {
                //Get the dashboard
                DTO_DashBoard dashboard = DashBoardBL.GetDashBoardByName(Helper.DashBOardNameAFH);
                helpRequestVUDetails.vu = vu;


                //Get the visual Unit Detail
                List<DTO_VisualUnitDetail> vuDetail = VisualUnitBL.GetVisualUnitDetail(vu.VisualUnitId);
                helpRequestVUDetails.vude = vuDetail;

                //Get the AFH dashboard
                helpRequestVUDetails.afhDashboardetail = dashboard;
            }
            return helpRequestVUDetails;
        }

        /// <summary>
        /// Pairs a list of user ids with the time at which that list was last updated.
        /// </summary>
        public struct AssignableUsersStruct
        {
            public List<int> userIds;
            public DateTime lastUpdatedDate;
        }
    }
}
