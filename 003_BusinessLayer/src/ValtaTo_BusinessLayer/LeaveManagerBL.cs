/*
 * Sets up and runs leave-request handling. A repeatable setup builds LMS metadata fields,
 * workspaces, reports and database objects. Runtime operations create, validate and update leave
 * requests, read shift data and send notifications. Initialize loads the provider and manager
 * metadata into two static fields and, when the leave manager setting is on, starts
 * InitializeLMSSchema in the background; that setup and GetSupervisorList read those fields later.
 * The setup looks up each item by name or GUID before creating it, so a later run only fills in
 * what is missing. Request operations mostly pass through to LeaveManagerDAL or to the data-mapper
 * stored-procedure path, while SendLeaveNotifications writes an in-app notification and then mails
 * each recipient on a background task through SendLMSNotification.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using System.Linq;
using ValtaTo.DataLayer;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Foundations.CommonPlatform.DataLayer;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Every member is static, so the only state is the two metadata fields and the hint
    /// dictionary, shared by all callers in the process. Initialize has to run before the setup or
    /// supervisor lookups can see metadata values.
    /// </summary>
    public class LeaveManagerBL
    {
        /// <summary>
        /// Set by Initialize from the field whose key is in the ProviderId app setting; it is null
        /// before that call and whenever the lookup finds nothing. InitializeLMSSchema takes its
        /// TableName for the "LMS Created By" and "Last Modified By" joins, using "Users" when it
        /// is null, and passes it to the drill-thru setup.
        /// </summary>
        public static DTO_MetaDataField providerMetadata;

        /// <summary>
        /// Set by Initialize from the field whose key is in the ManagerMetadata app setting.
        /// GetSupervisorList matches user attributes against its FieldKey, and while this is null
        /// no supervisor is ever added to a notification's recipients.
        /// </summary>
        public static DTO_MetaDataField managerMetadata;


        //Messages for leave request

        public const string ERR_LEAVE_NOT_CREATED = "Leave request not created";
        /// <summary>
        /// The ERR_ constants are short codes; the same strings are the keys of the hint dictionary
        /// below, and the concurrency code is also returned as a MessageResult text by
        /// ValidateRequestBeforeUpdation.
        /// </summary>
        public const string ERR_LEAVE_NOT_FOUND = "Leave request not found";
        public const string ERR_INVALID_LEAVE_INPUT = "Invalid Leave Details";
        public const string ERR_INVALID_LEAVE_PROVIDER = "Invalid Provider details";
        public const string ERR_LEAVE_NOT_UPDATED = "Unable to Update Leave Request";
        public const string ERR_LEAVE_MODIFIED_BY_ANOTHER_USER = "Leave request modified simultaneously";
        public const string ERR_LEAVE_ACCESS_DENIED = "Leave request access denied";
        public const string ERR_LEAVE_DUPLICATE = "Leave request already exists.";

        /// <summary>
        /// Maps each ERR_ constant to the longer text for the user. UpdateLeaveRequest reads it
        /// with the indexer, which throws KeyNotFoundException for a missing key, so a new constant
        /// used that way needs an entry here; all eight constants above currently have one.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>() {
                { ERR_LEAVE_NOT_CREATED, "Could not create leave request, unexpected error occoured." },
                { ERR_LEAVE_NOT_FOUND, "Leave with given details not found." },
                { ERR_INVALID_LEAVE_INPUT, "Sorry, invalid input for leave." },
                { ERR_LEAVE_NOT_UPDATED, "Could not update leave request, unexpected error occoured." },
                { ERR_LEAVE_MODIFIED_BY_ANOTHER_USER, "This leave request is possibly updated by another user since you last loaded it. Please reload the Request and try to modify it." },
                { ERR_LEAVE_ACCESS_DENIED, "Access Denied." },
                { ERR_INVALID_LEAVE_PROVIDER, "Sorry, provider information not found." },
                { ERR_LEAVE_DUPLICATE, "Sorry, leave request for same dates already exists." }

                };


        /// <summary>
        /// Call once at startup before the other members rely on the static metadata fields. It
        /// reads both fields synchronously and only then, if enabled, starts the schema setup, so
        /// the setup always sees the values loaded here.
        /// </summary>
        public static void Initialize()
        {
            // Both setting reads default to "0", so a missing setting asks the metadata lookup for
            // field key 0, and whatever that lookup returns, possibly null, becomes the static
            // value used by the rest of the class.
            providerMetadata = MetaDataDAL.GetMetaDataFieldWithFieldKey(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "0")));
            managerMetadata = MetaDataDAL.GetMetaDataFieldWithFieldKey(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ManagerMetadata", "0")));
            // The setting comes back as an object and is unboxed with a cast, so the lookup must
            // yield a boolean here; any other runtime type makes the cast throw before the
            // background work is started.
            bool enableLeaveManager = (bool)AppSettingBL.GetAppSettingValue("EnableLeaveManager", "No");

            if (enableLeaveManager)
            {
                // The setup runs on a task that is started and never awaited, so Initialize
                // returns at once. Errors inside the setup do not reach this caller;
                // InitializeLMSSchema logs them in its own catch block.
                Task t = new Task(() => InitializeLMSSchema());
                t.Start();
            }

        }
        /// <summary>
        /// Does all its work synchronously on the calling thread and returns an already finished
        /// task, so awaiting it adds nothing. Order matters: metadata fields first, then the
        /// bootstrap user, workspaces and reports that refer to those fields, then drill-thrus and
        /// database objects.
        /// </summary>
        public static Task InitializeLMSSchema()
        {
            // Blocks until the platform's critical bootstrap has signalled, so none of the
            // metadata, user or dashboard calls below start before it.
            AppSettingBL.WaitForCriticalBootStrap();
            // An exception in any step skips every later step and is passed to ErrorHandler in the
            // catch at the end. Whatever was created before the failure stays, and because each
            // step checks for its item first, the next run resumes by filling in the missing
            // items.
            try
            {
                TracerHelper.Info("LMS Initialization started.", "Platform", "InitializeLMSSchema");


                // These two DTOs are created once and reused by every field block below. Each
                // block reassigns only the properties it lists, so an omitted property keeps its
                // value from the last block that ran; for example DimensionTableJoinKey stays "Id"
                // after the "LMS Created By" field is written, until the "Request Status" block
                // sets "_key".
                DTO_MetaDataPaletteConfiguration metalmsdisplay = new DTO_MetaDataPaletteConfiguration();
                DTO_MetaDataField metalmsfield = new DTO_MetaDataField();
                MetaDataBL MetaBL = new MetaDataBL();
                int fieldid;
                DTO_User bootstrapuser;

                // Each field is handled in two steps. The first looks up the palette column by
                // category "LMS" and field name; a key of zero or less means no such column, so a
                // palette configuration is created. Category order 999 is used for every LMS
                // column.
                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Request Count";
                    metalmsdisplay.DataType = Helper.HLDataType.Integer;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = false;
                    metalmsdisplay.Measurable = true;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "Total Requests";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                // The key is read again because the palette insert above assigns it. The
                // MetaDataField row is written only when that key is positive and no row with that
                // FieldKey exists. On a first run the lookup gives 0, the palette entry is
                // created, the reread gives the new key, no row exists yet and one is written; on
                // a second run both checks find their entries and nothing is written.
                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count");
                var exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    metalmsfield.ColumnName = "Id";
                    // The count field maps to the Id column of LMS_Request with empty fact-table
                    // settings, so it is read directly from the request table without a join; the
                    // reports below count this column.
                    metalmsfield.TableName = "LMS_Request";
                    metalmsfield.AliasName = null;
                    metalmsfield.FactTableJoinKey = "";
                    metalmsfield.FactTableName = "";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Request Date";
                    metalmsdisplay.DataType = Helper.HLDataType.Date;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = true;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    // Request Date is the creation timestamp of the request row, the same table as
                    // the count field, so no join is configured for it.
                    metalmsfield.ColumnName = "ts_CreationDateTime";
                    metalmsfield.TableName = "LMS_Request";
                    metalmsfield.AliasName = null;
                    metalmsfield.FactTableJoinKey = "";
                    metalmsfield.FactTableName = "";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "LMS Created By");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "LMS Created By";
                    metalmsdisplay.DataType = Helper.HLDataType.String;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = false;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "LMS Created By");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    metalmsfield.ColumnName = "DisplayName";
                    // Requester name: DisplayName from the provider table, aliased "tpr", joined
                    // from LMS_Request.RequesterId to the dimension's Id. The "Last Modified By"
                    // field joins the same table under "tprr", which keeps the two joins apart
                    // when both fields appear together.
                    metalmsfield.TableName = (providerMetadata != null ? providerMetadata.TableName : "Users");
                    metalmsfield.AliasName = "tpr";
                    metalmsfield.FactTableJoinKey = "RequesterId";
                    metalmsfield.FactTableName = "LMS_Request";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    metalmsfield.DimensionTableJoinKey = "Id";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Status");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Request Status";
                    metalmsdisplay.DataType = Helper.HLDataType.String;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = false;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Status");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    metalmsfield.ColumnName = "FriendlyName";
                    // Status name: FriendlyName from LMS_dim_requeststatus, aliased "req", joined
                    // from fk_RequestStatus to _key. getLeaveStatusList reads the same dimension
                    // table when requests are validated.
                    metalmsfield.TableName = "LMS_dim_requeststatus";
                    metalmsfield.AliasName = "req";
                    metalmsfield.FactTableJoinKey = "fk_RequestStatus";
                    metalmsfield.FactTableName = "LMS_Request";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    metalmsfield.DimensionTableJoinKey = "_key";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified Date");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Last Modified Date";
                    metalmsdisplay.DataType = Helper.HLDataType.Date;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = true;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified Date");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    // Last Modified Date maps to ts_ModificationDateTime, the same column
                    // ValidateRequestBeforeUpdation compares with the reader's last-read time to
                    // detect a concurrent change.
                    metalmsfield.ColumnName = "ts_ModificationDateTime";
                    metalmsfield.TableName = "LMS_Request";
                    metalmsfield.AliasName = null;
                    metalmsfield.FactTableJoinKey = "";
                    metalmsfield.FactTableName = "";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified By");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Last Modified By";
                    metalmsdisplay.DataType = Helper.HLDataType.String;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = false;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Last Modified By");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    metalmsfield.ColumnName = "DisplayName";
                    // Same provider-table join as the requester field, but keyed on
                    // ModifiedByUserId and aliased "tprr".
                    metalmsfield.TableName = (providerMetadata != null ? providerMetadata.TableName : "Users");
                    metalmsfield.AliasName = "tprr";
                    metalmsfield.FactTableJoinKey = "ModifiedByUserId";
                    metalmsfield.FactTableName = "LMS_Request";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    metalmsfield.DimensionTableJoinKey = "Id";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }


                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Leave Start Date");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Leave Start Date";
                    metalmsdisplay.DataType = Helper.HLDataType.Date;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = true;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }


                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Leave Start Date");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    // Leave Start Date maps to ts_StartingDateTime, the start value that
                    // notification texts also print.
                    metalmsfield.ColumnName = "ts_StartingDateTime";
                    metalmsfield.TableName = "LMS_Request";
                    metalmsfield.AliasName = null;
                    metalmsfield.FactTableJoinKey = "";
                    metalmsfield.FactTableName = "";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Leave Type");

                if (fieldid <= 0)
                {
                    metalmsdisplay.CategoryName = "LMS";
                    metalmsdisplay.FieldName = "Leave Type";
                    metalmsdisplay.DataType = Helper.HLDataType.String;
                    metalmsdisplay.DisplayInPalette = true;
                    metalmsdisplay.Available = true;
                    metalmsdisplay.Filterable = true;
                    metalmsdisplay.Measurable = false;
                    metalmsdisplay.CategoryDisplayOrder = 999;
                    metalmsdisplay.FieldDesc = "";
                    var MetaDataPaletteConfiguration = MetaBL.CreateMetadataPaletteConfiguration(metalmsdisplay);
                }

                fieldid = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Leave Type");
                exists = SchemaInitDAL.check_row_exist("MetaDataField", "FieldKey", fieldid.ToString());
                if (fieldid > 0 && !exists)
                {
                    metalmsfield.FieldKey = fieldid;
                    metalmsfield.ColumnName = "FriendlyName";
                    metalmsfield.TableName = "LMS_dim_vacationtype";
                    // Leave Type takes FriendlyName from LMS_dim_vacationtype, joined from
                    // fk_VacationType to _key, with no alias. getVacationTypesList reads the same
                    // table to name the leave type in notifications.
                    metalmsfield.AliasName = null;
                    metalmsfield.FactTableJoinKey = "fk_VacationType";
                    metalmsfield.FactTableName = "LMS_Request";
                    metalmsfield.DrillThruDefault = false;
                    metalmsfield.DrillThruType = "Leaves";
                    metalmsfield.FactGroupName = "Leaves";
                    metalmsfield.DimensionTableJoinKey = "_key";
                    MetaBL.CreateMetaDataField(metalmsfield, null, null);
                }

                TracerHelper.Info("LMS : Metadatas creation completed", "Platform", "InitializeLMSSchema");

                // CREATE WORKSPACE AND REPORTS ----------------------------------

                bootstrapuser = UserBL.GetUserByEmail(UserBL.BootstrapUserEmail, false);
                // Every workspace and report below is created in the name of this user. If the
                // user is missing, an exception ends the setup here, after the metadata fields are
                // already in place.
                if (bootstrapuser == null)
                {
                    Exception exp = new Exception("Bootstrap User Not Found, LMS init error");
                    throw exp;
                }

                //-------------------- create my leave requests workspace -----------------

                DTO_DashBoard DashBoard;

                // Workspaces are found by GUID. "MyLeaveRequests" and "AllLeaveRequests" are also
                // the workspace names that notification links point at, so a change to either GUID
                // has to be matched in SendLeaveNotifications and SendLMSNotification.
                DashBoard = DashBoardDAL.GetDashBoardByGuid("MyLeaveRequests");

                if (DashBoard == null)
                {
                    // A failed status throws and ends the setup. On success the dashboard is
                    // loaded again by its new id, so DashBoard holds the stored record whose Name
                    // and DashBoardId the report blocks below use.
                    Response_AddNewDashBoard newDashBoard = DashBoardBL.AddNewDashBoard("My Leave Requests", "My Leave Requests", 1, bootstrapuser, "MyLeaveRequests");
                    if (newDashBoard.Status.OperationStatus == MessageStatus.StatusType.success)
                    {
                        DashBoard = DashBoardBL.GetDashBoard(newDashBoard.DashBoardId);
                    }
                    else
                    {
                        Exception hlException = new Exception("Unable to create My Leave Requests Dashboard");
                        throw hlException;
                    }
                }

                TracerHelper.Info("LMS : My Leave Requests workspace creation completed", "Platform", "InitializeLMSSchema");




                //-------------------- create my leaves pivot table -----------------

                DTO_VisualUnit VisualUnit;

                // Reports are found by AppGUID, and only a missing one is built, so changes made
                // to an existing report are kept on reruns.
                VisualUnit = VisualUnitDAL.GetVisualUnitByGuid("VuMyLeaves");

                if (VisualUnit == null)
                {

                    Request_EditSaveVisualUnit request1 = new Request_EditSaveVisualUnit();
                    List<DTO_VisualUnitDetail> MeasureList1 = new List<DTO_VisualUnitDetail>();
                    DTO_VisualUnitDetail AD1 = new DTO_VisualUnitDetail();
                    List<DTO_VisualUnitDetail> XAxisList1 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> YAxisList = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> FilterableList = new List<DTO_VisualUnitDetail>();

                    // A blank unit is created first only to obtain a VisualUnitId. The request
                    // below then carries that same id, and EditSaveVisualUnit stores the full
                    // definition over the blank unit.
                    DTO_VisualUnit newVisualUnit = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapuser, "");

                    request1 = new Request_EditSaveVisualUnit();
                    request1.VisualUnitId = newVisualUnit.VisualUnitId;

                    request1.VisualUnit.VisualUnitId = request1.VisualUnitId;
                    request1.VisualUnit.Name = "My Leave Requests";
                    request1.VisualUnit.Description = "My Leave Requests";
                    request1.VisualUnit.ViewerType = Helper.VisualUnitViewerType.pivot;
                    request1.VisualUnit.Preview = "N";
                    request1.VisualUnit.RefreshInterval = 1;
                    request1.VisualUnit.PrivacyLock = Helper.PrivacyLock.all;
                    request1.VisualUnit.AllowDrillThru = "Y";
                    request1.VisualUnit.UserId = bootstrapuser.Id;
                    request1.VisualUnit.UpdatedByUserId = bootstrapuser.Id;
                    request1.dashboardName = DashBoard.Name;

                    request1.VisualUnit.AppGUID = "VuMyLeaves";

                    //Measure List
                    MeasureList1 = new List<DTO_VisualUnitDetail>();
                    // The single measure is COUNT over the "Request Count" field, whose column is
                    // LMS_Request.Id, so the pivot shows the number of matching requests.
                    AD1 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count"),
                        AxisType = "M",
                        AggregateFunction = Helper.HLAggregateFunction.COUNT,
                        AggregateFunctionName = Helper.HLAggregateFunction.COUNT.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    MeasureList1.Add(AD1);

                    request1.VisualUnit.MeasureList = MeasureList1;

                    // Filter List
                    FilterableList = new List<DTO_VisualUnitDetail>();

                    //filter 1
                    AD1 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date"),
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = "has a valid date",
                        _internal_types_filterlookup = 16,
                        FilterDisplayText = "has a valid date"
                    };
                    // The first filter keeps rows whose Request Date passes the "has a valid date"
                    // filter, lookup type 16, the same filter the other date-filtered reports use.
                    FilterableList.Add(AD1);

                    //filter2
                    if (Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "-1")) > -1)
                    {
                        AD1 = new DTO_VisualUnitDetail
                        {
                            MetaDataId = Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "-1")),
                            AxisType = "F",
                            DisplayOrder = 1,
                            FilterValue = "- personalized via user setting -",
                            _internal_types_filterlookup = 0,
                            FilterDisplayText = "Include any of [- personalized via user setting -]"
                        };
                        FilterableList.Add(AD1);
                    }

                    request1.VisualUnit.FilterableList = FilterableList;


                    // x axis is always blank
                    XAxisList1 = new List<DTO_VisualUnitDetail>();
                    request1.VisualUnit.XAxisList = XAxisList1;

                    // y axis is always blank
                    YAxisList = new List<DTO_VisualUnitDetail>();
                    request1.VisualUnit.YAxisList = YAxisList;

                    // The report is saved in the bootstrap user's name. A non-success status
                    // throws before the attach call, so the blank unit from above is left without
                    // a dashboard and the catch block ends the setup.
                    Response_EditSaveVisualUnit response2 = VisualUnitBL.EditSaveVisualUnit(request1, bootstrapuser, true);
                    if (response2.Status.OperationStatus != MessageStatus.StatusType.success)
                    {
                        Exception exp = new Exception("Unable to save Personalized My Leave Requests");
                        throw exp;
                    }
                    // The unit is attached to whichever dashboard DashBoard holds at this point,
                    // here My Leave Requests. The value 5 is passed for every attachment in this
                    // method.
                    DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, newVisualUnit.VisualUnitId, 5);
                }

                TracerHelper.Info("LMS : My Leave Requests report creation completed", "Platform", "InitializeLMSSchema");


                // Create form
                VisualUnit = VisualUnitDAL.GetVisualUnitByGuid("guidfor_lms_form");

                if (VisualUnit == null)
                {

                    Request_EditSaveVisualUnit request3 = new Request_EditSaveVisualUnit();
                    List<DTO_VisualUnitDetail> MeasureList3 = new List<DTO_VisualUnitDetail>();
                    DTO_VisualUnitDetail AD3 = new DTO_VisualUnitDetail();
                    List<DTO_VisualUnitDetail> XAxisList3 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> YAxisList3 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> FilterableList3 = new List<DTO_VisualUnitDetail>();

                    DTO_VisualUnit newVisualUnit3 = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapuser, "");

                    request3 = new Request_EditSaveVisualUnit();
                    request3.VisualUnitId = newVisualUnit3.VisualUnitId;

                    request3.VisualUnit.VisualUnitId = request3.VisualUnitId;
                    request3.VisualUnit.Name = "Leave Requests";
                    request3.VisualUnit.Description = "Leave Requests Form";
                    request3.VisualUnit.ViewerType = Helper.VisualUnitViewerType.LMS_Form;
                    request3.VisualUnit.Preview = "N";
                    request3.VisualUnit.RefreshInterval = 0;
                    request3.VisualUnit.PrivacyLock = Helper.PrivacyLock.all;
                    request3.VisualUnit.AllowDrillThru = "Y";
                    request3.VisualUnit.UserId = bootstrapuser.Id;
                    request3.VisualUnit.UpdatedByUserId = bootstrapuser.Id;
                    request3.dashboardName = DashBoard.Name;

                    request3.VisualUnit.AppGUID = "guidfor_lms_form";

                    //Measure List
                    MeasureList3 = new List<DTO_VisualUnitDetail>();
                    // Unlike the other reports, the form's measure, filter and X-axis entries use
                    // fixed metadata ids (11, 12 and 13) instead of keys looked up by category and
                    // name.
                    AD3 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = 11,
                        AxisType = "M",
                        AggregateFunction = Helper.HLAggregateFunction.COUNT,
                        AggregateFunctionName = Helper.HLAggregateFunction.COUNT.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    MeasureList3.Add(AD3);

                    request3.VisualUnit.MeasureList = MeasureList3;

                    // Filter List
                    FilterableList3 = new List<DTO_VisualUnitDetail>();

                    AD3 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = 12,
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = "has a valid date",
                        _internal_types_filterlookup = 16,
                        FilterDisplayText = "has a valid date"
                    };
                    FilterableList3.Add(AD3);

                    request3.VisualUnit.FilterableList = FilterableList3;

                    //X Axis List
                    XAxisList3 = new List<DTO_VisualUnitDetail>();
                    // The form is the only unit here with an X-axis entry; it has no aggregate
                    // function, while the measure keeps COUNT.
                    AD3 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = 13,
                        AxisType = "X",
                        AggregateFunction = Helper.HLAggregateFunction.NONE,
                        AggregateFunctionName = Helper.HLAggregateFunction.NONE.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    XAxisList3.Add(AD3);
                    request3.VisualUnit.XAxisList = XAxisList3;

                    // Y axis is always blank
                    YAxisList3 = new List<DTO_VisualUnitDetail>();
                    request3.VisualUnit.YAxisList = YAxisList3;


                    Response_EditSaveVisualUnit response3 = VisualUnitBL.EditSaveVisualUnit(request3, bootstrapuser, true);
                    if (response3.Status.OperationStatus != MessageStatus.StatusType.success)
                    {
                        Exception exp = new Exception("Unable to save Leave Requests");
                        throw exp;
                    }
                    DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, newVisualUnit3.VisualUnitId, 5);
                }

                TracerHelper.Info("LMS : Leave Requests Form creation completed", "Platform", "InitializeLMSSchema");



                //--------------------create all leave request workspace------------

                DashBoard = DashBoardDAL.GetDashBoardByGuid("AllLeaveRequests");

                if (DashBoard == null)
                {
                    Response_AddNewDashBoard newDashBoard1 = DashBoardBL.AddNewDashBoard("All Leave Requests", "All Leave Requests", 1, bootstrapuser, "AllLeaveRequests");
                    if (newDashBoard1.Status.OperationStatus == MessageStatus.StatusType.success)
                    {
                        DashBoard = DashBoardBL.GetDashBoard(newDashBoard1.DashBoardId);
                    }
                    else
                    {
                        Exception hlException = new Exception("Unable to create All Leave Requests Dashboard");
                        throw hlException;
                    }
                }

                TracerHelper.Info("LMS : All Leave Requests workspace creation completed", "Platform", "InitializeLMSSchema");


                //Add Form Unit to all leave request workspace

                DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, VisualUnitDAL.GetVisualUnitByGuid("guidfor_lms_form").VisualUnitId, 5);

                TracerHelper.Info("LMS : Leave Requests form attached to Leave Requests workspace completed", "Platform", "InitializeLMSSchema");



                //-------------------- create all leave requests report -----------------

                VisualUnit = VisualUnitDAL.GetVisualUnitByGuid("VuAllLeaves");

                if (VisualUnit == null)
                {

                    Request_EditSaveVisualUnit request4 = new Request_EditSaveVisualUnit();
                    List<DTO_VisualUnitDetail> MeasureList4 = new List<DTO_VisualUnitDetail>();
                    DTO_VisualUnitDetail AD4 = new DTO_VisualUnitDetail();
                    List<DTO_VisualUnitDetail> XAxisList4 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> YAxisList4 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> FilterableList4 = new List<DTO_VisualUnitDetail>();

                    DTO_VisualUnit newVisualUnit4 = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapuser, "");

                    request4 = new Request_EditSaveVisualUnit();
                    request4.VisualUnitId = newVisualUnit4.VisualUnitId;

                    request4.VisualUnit.VisualUnitId = request4.VisualUnitId;
                    request4.VisualUnit.Name = "All Leave Requests";
                    request4.VisualUnit.Description = "All Leave Requests";
                    request4.VisualUnit.ViewerType = Helper.VisualUnitViewerType.HTML5_Clustered_Column_Chart;
                    request4.VisualUnit.Preview = "N";
                    request4.VisualUnit.RefreshInterval = 1;
                    request4.VisualUnit.PrivacyLock = Helper.PrivacyLock.all;
                    request4.VisualUnit.AllowDrillThru = "Y";
                    request4.VisualUnit.UserId = bootstrapuser.Id;
                    request4.VisualUnit.UpdatedByUserId = bootstrapuser.Id;
                    request4.dashboardName = DashBoard.Name;

                    request4.VisualUnit.AppGUID = "VuAllLeaves";

                    //Measure List
                    MeasureList4 = new List<DTO_VisualUnitDetail>();
                    AD4 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count"),
                        AxisType = "M",
                        AggregateFunction = Helper.HLAggregateFunction.COUNT,
                        AggregateFunctionName = Helper.HLAggregateFunction.COUNT.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    MeasureList4.Add(AD4);

                    request4.VisualUnit.MeasureList = MeasureList4;

                    // Filter List
                    FilterableList4 = new List<DTO_VisualUnitDetail>();

                    //filter 1
                    AD4 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date"),
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = "has a valid date",
                        _internal_types_filterlookup = 16,
                        FilterDisplayText = "has a valid date"
                    };
                    FilterableList4.Add(AD4);

                    //filter2
                    if (Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderLocationId", "-1")) > -1)
                    {
                        AD4 = new DTO_VisualUnitDetail
                        {
                            MetaDataId = Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderLocationId", "-1")),
                            AxisType = "F",
                            DisplayOrder = 1,
                            FilterValue = "- personalized via user setting -",
                            _internal_types_filterlookup = 0,
                            FilterDisplayText = "Include any of [- personalized via user setting -]"
                        };
                        FilterableList4.Add(AD4);
                    }

                    request4.VisualUnit.FilterableList = FilterableList4;

                    // x axis is always blank
                    XAxisList4 = new List<DTO_VisualUnitDetail>();
                    request4.VisualUnit.XAxisList = XAxisList4;

                    // y axis is always blank
                    YAxisList4 = new List<DTO_VisualUnitDetail>();
                    request4.VisualUnit.YAxisList = YAxisList4;

                    Response_EditSaveVisualUnit response5 = VisualUnitBL.EditSaveVisualUnit(request4, bootstrapuser, true);
                    if (response5.Status.OperationStatus != MessageStatus.StatusType.success)
                    {
                        Exception exp = new Exception("Unable to save All Leave Requests");
                        throw exp;
                    }
                    DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, newVisualUnit4.VisualUnitId, 5);
                }

                TracerHelper.Info("LMS : All Leave Requests report creation completed", "Platform", "InitializeLMSSchema");




                //-------------------- create all open leave request report -----------------
                VisualUnit = VisualUnitDAL.GetVisualUnitByGuid("VuAllOpenLeaves");

                if (VisualUnit == null)
                {

                    Request_EditSaveVisualUnit request5 = new Request_EditSaveVisualUnit();
                    List<DTO_VisualUnitDetail> MeasureList5 = new List<DTO_VisualUnitDetail>();
                    DTO_VisualUnitDetail AD5 = new DTO_VisualUnitDetail();
                    List<DTO_VisualUnitDetail> XAxisList5 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> YAxisList5 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> FilterableList5 = new List<DTO_VisualUnitDetail>();

                    DTO_VisualUnit newVisualUnit5 = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapuser, "");



                    request5.VisualUnitId = newVisualUnit5.VisualUnitId;

                    request5.VisualUnit.VisualUnitId = request5.VisualUnitId;
                    request5.VisualUnit.Name = "All Open Leave Requests";
                    request5.VisualUnit.Description = "All Open Leave Requests";
                    request5.VisualUnit.ViewerType = Helper.VisualUnitViewerType.HTML5_Clustered_Column_Chart;
                    request5.VisualUnit.Preview = "N";
                    request5.VisualUnit.RefreshInterval = 1;
                    request5.VisualUnit.PrivacyLock = Helper.PrivacyLock.all;
                    request5.VisualUnit.AllowDrillThru = "Y";
                    request5.VisualUnit.UserId = bootstrapuser.Id;
                    request5.VisualUnit.UpdatedByUserId = bootstrapuser.Id;
                    request5.dashboardName = DashBoard.Name;

                    request5.VisualUnit.AppGUID = "VuAllOpenLeaves";

                    //Measure List
                    MeasureList5 = new List<DTO_VisualUnitDetail>();
                    AD5 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count"),
                        AxisType = "M",
                        AggregateFunction = Helper.HLAggregateFunction.COUNT,
                        AggregateFunctionName = Helper.HLAggregateFunction.COUNT.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    MeasureList5.Add(AD5);

                    request5.VisualUnit.MeasureList = MeasureList5;

                    // Filter List
                    FilterableList5 = new List<DTO_VisualUnitDetail>();
                    // The open-requests report filters on Request Status instead of Request Date.
                    // Its value string is stored exactly as written, with lookup type 0, and the
                    // status names inside the brackets are matched by the report engine, not by
                    // this class.
                    AD5 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Status"),
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = "[INCLUDE] [ANY] [New__RequestPending__Negotiate]",
                        _internal_types_filterlookup = 0,
                        FilterDisplayText = "has a valid date"
                    };
                    FilterableList5.Add(AD5);

                    //filter2
                    if (Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderLocationId", "-1")) > -1)
                    {
                        AD5 = new DTO_VisualUnitDetail
                        {
                            MetaDataId = Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderLocationId", "-1")),
                            AxisType = "F",
                            DisplayOrder = 1,
                            FilterValue = "- personalized via user setting -",
                            _internal_types_filterlookup = 0,
                            FilterDisplayText = "Include any of [- personalized via user setting -]"
                        };
                        FilterableList5.Add(AD5);
                    }

                    request5.VisualUnit.FilterableList = FilterableList5;

                    // x axis is always blank
                    XAxisList5 = new List<DTO_VisualUnitDetail>();
                    request5.VisualUnit.XAxisList = XAxisList5;

                    // y axis is always blank
                    YAxisList5 = new List<DTO_VisualUnitDetail>();
                    request5.VisualUnit.YAxisList = YAxisList5;


                    Response_EditSaveVisualUnit response6 = VisualUnitBL.EditSaveVisualUnit(request5, bootstrapuser, true);
                    if (response6.Status.OperationStatus != MessageStatus.StatusType.success)
                    {
                        Exception exp = new Exception("Unable to save All Open Leave Requests");
                        throw exp;
                    }
                    DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, newVisualUnit5.VisualUnitId, 5);
                }

                TracerHelper.Info("LMS : All Open Leave Requests report creation completed", "Platform", "InitializeLMSSchema");



                //--------------------create All leave requests (Non Personalized) workspace ----------------

                DashBoard = DashBoardDAL.GetDashBoardByGuid("AllLeaveNonPersonalized");

                if (DashBoard == null)
                {
                    Response_AddNewDashBoard newDashBoard2 = DashBoardBL.AddNewDashBoard("All Leave Requests-Non personalized", "All Leave Requests-Non personalized", 1, bootstrapuser, "AllLeaveNonPersonalized");
                    if (newDashBoard2.Status.OperationStatus == MessageStatus.StatusType.success)
                    {
                        DashBoard = DashBoardBL.GetDashBoard(newDashBoard2.DashBoardId);
                    }
                    else
                    {
                        Exception hlException = new Exception("Unable to create All Leave Requests-Non personalized Dashboard");
                        throw hlException;
                    }
                }

                TracerHelper.Info("LMS : All Leave Requests-Non personalized workspace creation completed", "Platform", "InitializeLMSSchema");

                //Add Form Unit to all leave request workspace

                DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, VisualUnitDAL.GetVisualUnitByGuid("guidfor_lms_form").VisualUnitId, 5);

                TracerHelper.Info("LMS : Leave Requests form attached to Leave Requests--Non personalized workspace completed", "Platform", "InitializeLMSSchema");

                //-------------------- create All leave requests (Non Personalized) report -----------------

                VisualUnit = VisualUnitDAL.GetVisualUnitByGuid("VuAllLeavesNonPersonalized");

                if (VisualUnit == null)
                {

                    Request_EditSaveVisualUnit request6 = new Request_EditSaveVisualUnit();
                    List<DTO_VisualUnitDetail> MeasureList6 = new List<DTO_VisualUnitDetail>();
                    DTO_VisualUnitDetail AD6 = new DTO_VisualUnitDetail();
                    List<DTO_VisualUnitDetail> XAxisList6 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> YAxisList6 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> FilterableList6 = new List<DTO_VisualUnitDetail>();

                    DTO_VisualUnit newVisualUnit6 = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapuser, "");

                    request6.VisualUnitId = newVisualUnit6.VisualUnitId;

                    request6.VisualUnit.VisualUnitId = request6.VisualUnitId;
                    request6.VisualUnit.Name = "All Leave Requests-Non personalized";
                    request6.VisualUnit.Description = "All Leave Requests-Non personalized";
                    request6.VisualUnit.ViewerType = Helper.VisualUnitViewerType.HTML5_Clustered_Column_Chart;
                    request6.VisualUnit.Preview = "N";
                    request6.VisualUnit.RefreshInterval = 1;
                    request6.VisualUnit.PrivacyLock = Helper.PrivacyLock.all;
                    request6.VisualUnit.AllowDrillThru = "Y";
                    request6.VisualUnit.UserId = bootstrapuser.Id;
                    request6.VisualUnit.UpdatedByUserId = bootstrapuser.Id;
                    request6.dashboardName = DashBoard.Name;

                    request6.VisualUnit.AppGUID = "VuAllLeavesNonPersonalized";

                    //Measure List
                    MeasureList6 = new List<DTO_VisualUnitDetail>();
                    AD6 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count"),
                        AxisType = "M",
                        AggregateFunction = Helper.HLAggregateFunction.COUNT,
                        AggregateFunctionName = Helper.HLAggregateFunction.COUNT.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    MeasureList6.Add(AD6);

                    request6.VisualUnit.MeasureList = MeasureList6;

                    // Filter List
                    FilterableList6 = new List<DTO_VisualUnitDetail>();
                    // Only the Request Date filter is added here; there is no ProviderLocationId
                    // filter, unlike VuAllLeaves.
                    AD6 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Date"),
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = "has a valid date",
                        _internal_types_filterlookup = 16,
                        FilterDisplayText = "has a valid date"
                    };
                    FilterableList6.Add(AD6);

                    request6.VisualUnit.FilterableList = FilterableList6;

                    // x axis is always blank
                    XAxisList6 = new List<DTO_VisualUnitDetail>();
                    request6.VisualUnit.XAxisList = XAxisList6;

                    // y axis is always blank
                    YAxisList6 = new List<DTO_VisualUnitDetail>();
                    request6.VisualUnit.YAxisList = YAxisList6;

                    Response_EditSaveVisualUnit response7 = VisualUnitBL.EditSaveVisualUnit(request6, bootstrapuser, true);
                    if (response7.Status.OperationStatus != MessageStatus.StatusType.success)
                    {
                        Exception exp = new Exception("Unable to save All Leave Requests-Non personalized");
                        throw exp;
                    }
                    DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, newVisualUnit6.VisualUnitId, 5);
                }

                TracerHelper.Info("LMS : All Leave Requests-Non personalized report creation completed", "Platform", "InitializeLMSSchema");


                //-------------------- create all open leave request report-----------------
                VisualUnit = VisualUnitDAL.GetVisualUnitByGuid("VuAllOpenLeavesNonPersonalized");

                if (VisualUnit == null)
                {

                    Request_EditSaveVisualUnit request7 = new Request_EditSaveVisualUnit();
                    List<DTO_VisualUnitDetail> MeasureList7 = new List<DTO_VisualUnitDetail>();
                    DTO_VisualUnitDetail AD7 = new DTO_VisualUnitDetail();
                    List<DTO_VisualUnitDetail> XAxisList7 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> YAxisList7 = new List<DTO_VisualUnitDetail>();
                    List<DTO_VisualUnitDetail> FilterableList7 = new List<DTO_VisualUnitDetail>();

                    DTO_VisualUnit newVisualUnit7 = VisualUnitBL.CreateEmptyShellVisualUnit(bootstrapuser, "");



                    request7.VisualUnitId = newVisualUnit7.VisualUnitId;

                    request7.VisualUnit.VisualUnitId = request7.VisualUnitId;
                    request7.VisualUnit.Name = "All Open Leave Requests-Non personalized";
                    request7.VisualUnit.Description = "All Open Leave Requests-Non personalized";
                    request7.VisualUnit.ViewerType = Helper.VisualUnitViewerType.HTML5_Clustered_Column_Chart;
                    request7.VisualUnit.Preview = "N";
                    request7.VisualUnit.RefreshInterval = 1;
                    request7.VisualUnit.PrivacyLock = Helper.PrivacyLock.all;
                    request7.VisualUnit.AllowDrillThru = "Y";
                    request7.VisualUnit.UserId = bootstrapuser.Id;
                    request7.VisualUnit.UpdatedByUserId = bootstrapuser.Id;
                    request7.dashboardName = DashBoard.Name;

                    request7.VisualUnit.AppGUID = "VuAllOpenLeavesNonPersonalized";

                    //Measure List
                    MeasureList7 = new List<DTO_VisualUnitDetail>();
                    AD7 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Count"),
                        AxisType = "M",
                        AggregateFunction = Helper.HLAggregateFunction.COUNT,
                        AggregateFunctionName = Helper.HLAggregateFunction.COUNT.ToString(),
                        DisplayOrder = 0,
                        AxisSubType = Helper.AxisSubType.NONE
                    };
                    MeasureList7.Add(AD7);

                    request7.VisualUnit.MeasureList = MeasureList7;

                    // Filter List
                    FilterableList7 = new List<DTO_VisualUnitDetail>();
                    AD7 = new DTO_VisualUnitDetail
                    {
                        MetaDataId = MetaDataDAL.GetFieldKeyOfMetaDataPaletteColumn("LMS", "Request Status"),
                        AxisType = "F",
                        DisplayOrder = 0,
                        FilterValue = "[INCLUDE] [ANY] [New__RequestPending__Negotiate]",
                        _internal_types_filterlookup = 0,
                        FilterDisplayText = "has a valid date"
                    };
                    FilterableList7.Add(AD7);

                    request7.VisualUnit.FilterableList = FilterableList7;

                    // x axis is always blank
                    XAxisList7 = new List<DTO_VisualUnitDetail>();
                    request7.VisualUnit.XAxisList = XAxisList7;

                    // y axis is always blank
                    YAxisList7 = new List<DTO_VisualUnitDetail>();
                    request7.VisualUnit.YAxisList = YAxisList7;


                    Response_EditSaveVisualUnit response8 = VisualUnitBL.EditSaveVisualUnit(request7, bootstrapuser, true);
                    if (response8.Status.OperationStatus != MessageStatus.StatusType.success)
                    {
                        Exception exp = new Exception("Unable to save All Open Leave Requests-Non personalized");
                        throw exp;
                    }
                    DashBoardDAL.AddVisualUnitToDashBoard(DashBoard.DashBoardId, newVisualUnit7.VisualUnitId, 5);
                }

                TracerHelper.Info("LMS : All Open Leave Requests report-Non personalized creation completed", "Platform", "InitializeLMSSchema");

                // Drillthru and stored proceudre creation  -------------------------------------------------

                List<DTO_MetadataDrillThruSet> mds = MetadataDrillThruBL.GetAllMds(true);

                LeaveManagerDAL.InitializeLMSDrillthrus(mds, providerMetadata);

                TracerHelper.Info("LMS : Leave Requests Drillthrus creation completed", "Platform", "InitializeLMSSchema");

                // The shift schema is set up before the stored procedures. Both are the last
                // steps, so a failure anywhere earlier leaves them undone until the next run.
                LeaveManagerDAL.InitializeLMSShiftsSchema();

                LeaveManagerDAL.InitializeLMSStoredProcs();

                TracerHelper.Info("LMS : Leave Requests stored proc creation completed", "Platform", "InitializeLMSSchema");

                TracerHelper.Info("LMS Initialization completed.", "Platform", "InitializeLMSSchema");




            }
            catch (Exception e)
            {
                // Any failure above ends here. The error is reported with this prefix and not
                // rethrown, so the background task started by Initialize always finishes normally.
                ErrorHandler.AppHandleError(e, "exception in InitializeLMSSchema Task: ");
            }

            // The same completed result is returned whether or not the setup succeeded, so the
            // returned task cannot be used to detect a failure; the log is the only record.
            return Task.FromResult("updated");
        }

        /// <summary>
        /// A direct pass-through with no checks of its own. Duplicate detection is a separate call,
        /// CheckifLeaveExists, and the returned object is whatever the DAL gives back.
        /// </summary>
        public static DTO_LeaveApplication CreateLeaveRequest(DTO_LeaveApplication leaveRequest)
        {
            
                return LeaveManagerDAL.CreateLeaveRequest(leaveRequest);
            
        }

        /// <summary>
        /// The DAL result is taken as a count of affected rows. Zero is turned into a
        /// FoundationsException carrying ERR_LEAVE_NOT_UPDATED and its hint from the dictionary,
        /// while any other value, including a negative one, is returned unchanged.
        /// </summary>
        public static int UpdateLeaveRequest(DTO_LeaveApplication leaveRequest)
        {
            
                int retVal = LeaveManagerDAL.UpdateLeaveRequest(leaveRequest);
                if (retVal == 0)
                {
                    throw new FoundationsException(LeaveManagerBL.ERR_LEAVE_NOT_UPDATED,
                        Validation_err_message_hints[LeaveManagerBL.ERR_LEAVE_NOT_UPDATED], false);
                }
                return retVal;   
        }

        /// <summary>
        /// Reads one request by id through the DAL with no further handling; what comes back for an
        /// unknown id is decided there.
        /// </summary>
        public static DTO_LeaveApplication GetLeaveDetails(int requestId)
        {
            
                return LeaveManagerDAL.GetLeaveDetails(requestId);
            
        }

        /// <summary>
        /// Asks the DAL whether a matching request already exists. The match rules live in the DAL,
        /// and ERR_LEAVE_DUPLICATE is the message code defined for a true result.
        /// </summary>
        public static bool CheckifLeaveExists(DTO_LeaveApplication request)
        {
            
                return LeaveManagerDAL.CheckifLeaveExists(request);
            
        }
        /// <summary>
        /// Builds a data-mapper request: the key is the shift stored-procedure name supplied by the
        /// DAL, the data is the caller's object, and the action is the name of the get member.
        /// AppDimensionBL runs it for the given user and the raw result is wrapped in a blob.
        /// GetRecommendations and UpdateShiftsFlag follow the same pattern with a different key and
        /// data object.
        /// </summary>
        public static DTO_DataMapperBlob GetShiftDetails(DTO_User userContext,DTO_ShiftDetails inputObject)
        {
            DTO_keyValues keyvalue = new DTO_keyValues();
            keyvalue.key = LeaveManagerDAL.GetShiftStoredProc();
            keyvalue.data = inputObject;
            keyvalue.action = Helper.DataMapperToolAction.get.ToString();
            DTO_DataMapperBlob result = new DTO_DataMapperBlob()
            {
                Value = AppDimensionBL.DataMapperAction(keyvalue, userContext)
            };
            return result;
        }

        /// <summary>
        /// Identical to GetShiftDetails except that the key is the recommendations stored-procedure
        /// name, so the same input shape is sent to a different procedure.
        /// </summary>
        public static DTO_DataMapperBlob GetRecommendations(DTO_User userContext, DTO_ShiftDetails inputObject)
        {
            DTO_keyValues keyvalue = new DTO_keyValues();
            keyvalue.key = LeaveManagerDAL.GetRecommendationsStoredProc();
            keyvalue.data = inputObject;
            keyvalue.action = Helper.DataMapperToolAction.get.ToString();
            DTO_DataMapperBlob result = new DTO_DataMapperBlob()
            {
                Value = AppDimensionBL.DataMapperAction(keyvalue, userContext)
            };
            return result;
        }

        /// <summary>
        /// Composes one in-app notification and one email per recipient for a comment or a status
        /// change. The subject and message depend on isStatusChanged and on fk_RequestStatus, the
        /// link depends on who acted, and recipients are approvers plus the requester and their
        /// supervisor, minus the acting user. Any status value outside the handled cases produces
        /// nothing.
        /// </summary>
        public static void SendLeaveNotifications(DTO_LeaveApplication leaverequest, DTO_User currentUser, bool isStatusChanged=true)
        {
            string subject = null;
            // The base link is the secured application URL plus "/ux/index.html#"; the workspace
            // path and request id are appended further down, once it is known whether the acting
            // user is the requester.
            string appfullurl = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.applicationURLSecured);
            appfullurl += "/ux/index.html#";
            DTO_NewNotification notification = new DTO_NewNotification();
            List<int> userIds = new List<int>();
            // Everyone with the LMS approve/decline/negotiate permission is a recipient. The list
            // is reduced to distinct ids, and a null result becomes an empty list so later Add
            // calls still work.
            var users = UserBL.GetUsers_SecurityCode(Helper.HLOperation.LMS_CAN_DISPLAY_APPROVE_DECIINE_NEGOTIATE, true, "APPROVED", true);
            userIds = users != null ? users.Select(x => x.Id).Distinct().ToList() : new List<int>();
            bool positivescenario = true;

            // If  comment is not added & action is not declined and approved , notification is not necessary
            if ((leaverequest.Comments == null || (leaverequest.Comments != null && leaverequest.Comments.Count == 0)) && !isStatusChanged)
            {
                // With no comment, whether the list is null or empty, and no status change, there
                // is nothing to report, so the method returns before any lookup or notification is
                // made.
                return;
            }

            // The leave type is matched on fk_VacationType to get its FriendlyName for the texts
            // below. FirstOrDefault returns null when no type matches, and every message here
            // reads FriendlyName from the result.
            DTO_VacationType LEAVE_NAME = getVacationTypesList().Where(x => x._key == leaverequest.fk_VacationType).FirstOrDefault();


            subject = string.Empty;
            string comment =string.Empty;

            // Only the first comment in the list is included, as "Comment: <text> ", and every
            // later branch appends this same string.
            if (leaverequest.Comments!=null && leaverequest.Comments.Count>0)
            {
                comment = string.Format("Comment: {0} ", leaverequest.Comments[0].Comment);
            }
            //sending notifications for comments
            if (!isStatusChanged && !string.IsNullOrEmpty(comment))
            {
                // Comment-only path. When the actor is not the requester the text names the
                // requester as well, so the message reads "X has added … for Y"; otherwise the
                // requester's name is left out.
                if (leaverequest.UserId != currentUser.Id)
                {
                    notification.Message = string.Format("{0} has added {6} for the {1} leave request ID: {2}" +
                            "  for {3} from {4} to {5} ", UserBL.GetUserById(leaverequest.Comments[0].UserId).FullName, LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(),
                            UserBL.GetUserById(leaverequest.UserId).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime, comment);
                }
                else
                {
                  notification.Message = string.Format("{0} has added {5} for the {1} leave request ID: {2}" +
                            "  from {3} to {4} ", UserBL.GetUserById(leaverequest.Comments[0].UserId).FullName, LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(),
                            leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime,  comment);
                }
                // The comment subject names the current user. On this path positivescenario stays
                // true while ObjectType and the recipient fields are not set, so the notification
                // is created with their default values.
                subject = string.Format("Comment added for leave request {0} by {1}"
                    , leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
            }

            //sending notification for approved, declined and negotiated
            if (isStatusChanged)
            {
            // The status key selects the wording and routing. Cases 1 and 2 go to the requester by
            // user id; 3 and 4 go through attribute data with the current user's id; 7 goes
            // through attribute data with -1. Any other key sets positivescenario to false, so no
            // notification and no email are produced.
            switch (leaverequest.fk_RequestStatus)
            {

                // Approved 

                case 1:
                        subject = string.Format("Approved leave request {0}" +
                   "  by  {1}" +
                   "  from {2} to {3}", leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        notification.Message = string.Format("{0} has approved the {1} leave request ID: {2} for {5} from {3} to {4}", UserBL.GetUserById(currentUser.Id).FullName
                        , LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(), leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime, UserBL.GetUserById(leaverequest.UserId).FullName);
                       
                    if (!string.IsNullOrEmpty(comment))
                    {
                        // When a comment was sent with the action, it is appended to the status
                        // text, giving for example "… from <start> to <end> and added a Comment:
                        // <text> ".
                        notification.Message+= " and added a " +  comment;
                    }
                    notification.ObjectType = Helper.NotificationObjectType.LMS;
                    notification.RecipientId = leaverequest.UserId;
                    notification.RecipientType = Helper.NotificationRecipientType.UserId;
                    break;
                    //Declined
                case 2:
                        subject = string.Format("Declined leave request {0}" +
                   "  by  {1}" +
                   "  from {2} to {3}", leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        notification.Message = string.Format("{0} has declined the {1} leave request ID: {2} for {5} from {3} to {4}", UserBL.GetUserById(currentUser.Id).FullName
                                         , LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(), leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime, UserBL.GetUserById(leaverequest.UserId).FullName);
                        if (!string.IsNullOrEmpty(comment))
                        {
                            notification.Message += " and added a " + comment;
                        }
                        notification.ObjectType = Helper.NotificationObjectType.LMS;
                    notification.RecipientId = leaverequest.UserId;
                    notification.RecipientType = Helper.NotificationRecipientType.UserId;
                    break;
                    //Negotiate
                case 3:
                       
                        subject = string.Format("Negotiation request for leave request {0}" +
                   "  by  {1}" +
                   "  for {2} from {3} to {4}", leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, UserBL.GetUserById(leaverequest.UserId).FullName,
                   leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        notification.Message = string.Format("{0} has submitted the negotiation request for the {1} leave request ID: {2} for {5} from {3} to {4}", UserBL.GetUserById(currentUser.Id).FullName
                                         , LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(), leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime, UserBL.GetUserById(leaverequest.UserId).FullName);
                        if (!string.IsNullOrEmpty(comment))
                        {
                            notification.Message += " and added a " + comment;
                        }
                        notification.ObjectType = Helper.NotificationObjectType.LMS_NEGOTIATE;
                    // For negotiation the recipient is the acting user's id resolved through
                    // attribute data, not the requester, and the object type is LMS_NEGOTIATE;
                    // case 4 uses the same routing.
                    notification.RecipientId = currentUser.Id;
                    notification.RecipientType = Helper.NotificationRecipientType.ThroughAttributeData;
                    break;
                    //Submitted
                case 4:
                        subject = string.Format("New Leave Request {0} submitted by {1} from {2} to {3}",
                   leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        notification.Message = string.Format("{0} has submitted a {1} leave request ID: {2} from {3} to {4}.", UserBL.GetUserById(currentUser.Id).FullName, LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(),
                  leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        if (!string.IsNullOrEmpty(comment))
                        {
                            notification.Message += " and added a " + comment;
                        }
                        notification.ObjectType = Helper.NotificationObjectType.LMS_NEGOTIATE;
                    notification.RecipientId = currentUser.Id;
                    notification.RecipientType = Helper.NotificationRecipientType.ThroughAttributeData;
                    break;
                    //Withdraw
                case 7:
                        subject = string.Format("Withdraw leave request {0}" +
                   " submitted by {1} " +
                   " from {2} to {3}", leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        // For a withdrawal made by someone other than the requester, the subject
                        // and the message are rebuilt so that both name the requester as "on
                        // behalf of".
                        if (leaverequest.UserId != currentUser.Id)
                        {
                            subject = string.Format("Withdraw leave request {0}" +
                    " submitted by {1} on behalf of {4} " +
                    " from {2} to {3}", leaverequest.Id, UserBL.GetUserById(currentUser.Id).FullName, leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime, UserBL.GetUserById(leaverequest.UserId).FullName);
                        }

                        notification.Message = string.Format("{0} has withdrawn the {1} leave request ID: {2} from {3} to {4}", UserBL.GetUserById(currentUser.Id).FullName
                                         , LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(), leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime);
                        if (leaverequest.UserId != currentUser.Id)
                        {
                            notification.Message = string.Format("{0} has withdrawn the {1} leave request ID: {2} from {3} to {4} on behalf of {5}", UserBL.GetUserById(currentUser.Id).FullName
                                        , LEAVE_NAME.FriendlyName, leaverequest.Id.ToString(), leaverequest.ts_StartingDateTime, leaverequest.ts_EndingDateTime, UserBL.GetUserById(leaverequest.UserId).FullName);
                        }
                        if (!string.IsNullOrEmpty(comment))
                        {
                            notification.Message += " and added a " + comment;
                        }
                        notification.ObjectType = Helper.NotificationObjectType.LMS_WITHDRAW;
                    // Withdrawals use recipient id -1 with attribute-data routing and their own
                    // object type, LMS_WITHDRAW.
                    notification.RecipientId = -1;
                    notification.RecipientType = Helper.NotificationRecipientType.ThroughAttributeData;
                    break;

                default:
                        positivescenario = false; //No such case as of now
                    break;
            }
        }
            //generate Url 
            if (positivescenario)
            {
                // The link opens MyLeaveRequests when the requester acted and AllLeaveRequests
                // otherwise, for example
                // "…/ux/index.html#workspace/AllLeaveRequests?LMS_applicationId=42".
                // SendLMSNotification still sends the requester a My Leave Requests link.
                if (leaverequest.UserId == currentUser.Id)
                {
                    appfullurl += string.Format("workspace/{0}?LMS_applicationId={1}", "MyLeaveRequests"
                        , leaverequest.Id.ToString());
                }
                else
                {
                    appfullurl += string.Format("workspace/{0}?LMS_applicationId={1}", "AllLeaveRequests"
                        , leaverequest.Id.ToString());

                }
                //adding supervisor id
                userIds.Add(leaverequest.UserId);
                // The requester and then their supervisor are added to the approver list.
                // GetSupervisorList adds to the same list through ref and returns it, so the
                // assignment keeps the same list object.
                userIds = GetSupervisorList(leaverequest.UserId, ref userIds);

                // making user Id's unique
                userIds = userIds.Select(x => x).Distinct().ToList();
                // Duplicates are removed and then the acting user is taken out, so nobody is
                // mailed about their own action. With approvers 5 and 9, requester 9, supervisor
                // 12 and actor 5, the list [5, 9, 9, 12] becomes [5, 9, 12] and then [9, 12].
                userIds.Remove(currentUser.Id);

                //notification 
                notification.ObjectId = leaverequest.Id;
                notification.Action = Helper.NotificationAction.GetView;
                notification.CreatedOn = DateTime.Now;
                notification.UpdatedOn = notification.CreatedOn;
                // The in-app notification expires seven days after creation, has issuer -1 and
                // IncludeInEmail set to "N". The email is sent separately below.
                notification.ExpiredBy = notification.CreatedOn.AddDays(7);
                notification.IssuerId = -1;
                notification.IncludeInEmail = Helper.ConvertToString('N');
                NotificationBL_New notificationBL = new NotificationBL_New();
                notificationBL.CreateNotification(notification);

                //send email
                Task t = new Task(() => SendLMSNotification(notification.Message, userIds, subject, appfullurl, leaverequest));
                t.Start();
            }
        }

        /// <summary>
        /// Adds at most one supervisor id to userIds and returns the same list. Nothing is added
        /// when the user has no attributes, when managerMetadata was not loaded, when no attribute
        /// matches its FieldKey, or when the attribute lookup finds no user.
        /// </summary>
        public static List<int> GetSupervisorList(int userId, ref List<int> userIds)
        {
            List<DTO_UserAttribute> userAttributes = UserBL.GetUserById(userId).GetUserAttributes();
            //get supervisor and add him/her to userIds  

            if (userAttributes != null && managerMetadata != null)
            {
                // The supervisor is stored as a user attribute under the manager metadata field;
                // only the first matching attribute is used.
                var supervisorAttribute = userAttributes.Where(x => x.MetaDataId == managerMetadata.FieldKey).FirstOrDefault();
                if (supervisorAttribute != null)
                {
                    // The query asks which user holds the ProviderId metadata with the
                    // supervisor's key; the setting defaults to -1 when absent. Only the first key
                    // value of the attribute is sent, and First throws if that attribute has no
                    // key values.
                    var parametersDict = new Dictionary<string, object>()
                            {
                                { "metadataId", Helper.ConvertToInt32(AppSettingDAL.AppSettingValue("ProviderId", "-1",false))},
                                {"userId", supervisorAttribute.KeyValues.First() }
                            };
                    // When several users match, only the first id returned is taken as the
                    // supervisor.
                    List<int> foundUserIds = UserDAL.GetUserFromAttributes(parametersDict);
                    if (foundUserIds != null && foundUserIds.Count > 0)
                        userIds.Add(foundUserIds.First());
                }
            }
            return userIds;
        }

        /// <summary>
        /// Sends one HTML email per id in order. Each body has a greeting with the first name, the
        /// encoded message, a login link and a sign-off. An exception for any user ends the loop,
        /// so later users get no mail, and it is logged rather than rethrown.
        /// </summary>
        public static void SendLMSNotification(string message, List<int> userIds, string subject, string appfullurl, DTO_LeaveApplication leaverequest)
        {
            //send mail to users
            try
            {
                foreach (var user in userIds)
                {
                    string userUrl = appfullurl;
                    //if user is requester , change url
                    if (user == leaverequest.UserId)
                    {
                        // The requester always gets the My Leave Requests link, even when the
                        // shared link points at All Leave Requests, so each person lands on a
                        // workspace that lists the request for them.
                        userUrl = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.applicationURLSecured);
                        userUrl += string.Format("/ux/index.html#workspace/{0}?LMS_applicationId={1}", "MyLeaveRequests"
                        , leaverequest.Id.ToString());
                    }

                    // The login link closes the div that the greeting opens; the message and the
                    // sign-off are then placed before and after it, so the final order is
                    // greeting, message, link, sign-off.
                    string body = string.Format("<br>For additional information or to update leave request, please <a href=\"{0}\">login.</a></div>",
                               (userUrl));
                    var destUser = UserBL.GetUserById(user);

                    StringBuilder mailBody = new StringBuilder();
                    // The first name and the message are HTML-encoded before going into the
                    // markup, while the subject line is passed unchanged.
                    mailBody.AppendFormat(@"<div style=""line-height: 18px; padding: 8px 0 8px 0; margin: 0;"">Dear {0},"
                        , Helper.Encode(destUser.FirstName));
                    body = "<br>" + Helper.Encode(message) + body;
                    body +="<br>Kind regards,";
                    body += "<br>Foundations Team</div>";
                    mailBody.Append(body);
                    // The email goes to the address stored on the user record, with "Leave Request
                    // Notification" used for two of the call's arguments.
                    EmailNotificationBL.SendNotifications(subject, "Leave Request Notification", mailBody, destUser.EmailAddress, "Leave Request Notification");
                }
            }
            catch (Exception ex)
            {
                // The error is written to the trace with its message and then passed to
                // ErrorHandler under the "-create-notification-lms" tag.
                TracerHelper.Error(string.Format("[Error] Failed to create LMS notification. {0}",ex.Message), "Platform", "SendLMSNotification");
                ErrorHandler.AppHandleError(ex, "-create-notification-lms");
            }
        }

        /// <summary>
        /// Reads the request-status dimension as objects; ValidateRequestBeforeUpdation takes
        /// ShowOnFormType and Showifinstate from these rows.
        /// </summary>
        public static List<DTO_LeaveStatus> getLeaveStatusList()
        {
            return UtilityBL.GetDimensionAsObjectList<DTO_LeaveStatus>("LMS_dim_requeststatus");
        }

        /// <summary>
        /// Reads the vacation-type dimension; notification texts use FriendlyName from the row
        /// whose _key matches the request.
        /// </summary>
        public static List<DTO_VacationType> getVacationTypesList()
        {
            return UtilityBL.GetDimensionAsObjectList<DTO_VacationType>("LMS_dim_vacationtype");
        }

        /// <summary>
        /// Returns a MessageResult whose Message stays unset when every check passes; on failure
        /// Message holds the reason and HelpMessage is set to failed. Checks run in order and the
        /// first failure is returned. When the status does not change, only the concurrency check
        /// applies.
        /// </summary>
        public static MessageResult ValidateRequestBeforeUpdation(DTO_LeaveApplication leaveApplication, DTO_LeaveApplication currentLeaveInDB)
        {
            MessageResult res = new MessageResult();
            //1.This case is when the request is updated before through a pivot or any other form unit
            if( leaveApplication.lastReadByCurrentUser< currentLeaveInDB.ts_ModificationDateTime)
            {
                // Concurrency check: if the stored request was modified after the time the caller
                // last read it, the update is refused with ERR_LEAVE_MODIFIED_BY_ANOTHER_USER. For
                // example, a read at 10:00 and a stored change at 10:05 fail this check.
                res.Message = LeaveManagerBL.ERR_LEAVE_MODIFIED_BY_ANOTHER_USER;
                res.HelpMessage = Helper.Status.failed;
                return res;
            }
            
            //2.Validate if Request Status is corrct
            if( currentLeaveInDB.fk_RequestStatus!= leaveApplication.fk_RequestStatus)
            {
                // The target status must exist in the status dimension; an unknown key fails here
                // before any JSON is parsed.
                DTO_LeaveStatus requestStatusFromDB = getLeaveStatusList().Where(x => x._key == leaveApplication.fk_RequestStatus).FirstOrDefault();
                if (requestStatusFromDB == null)
                {
                    res.Message = "Invalid Request Status. Please refresh the request and try again";
                    res.HelpMessage= Helper.Status.failed;
                    return res;
                }
                                
                //parse json string
                List<string> showOnFormType= JObject.Parse(requestStatusFromDB.ShowOnFormType)["showOnFormType"].Select(y => y.ToString()).ToList();

                //validate if the form has approver hidden fieldd
                if( showOnFormType.Count ==1 &&  showOnFormType[0] == "approver" )
                {
                    //validate logged in user is not the approver
                    if( leaveApplication.ApproverUserId == leaveApplication.RequesterId)
                    {
                        // Reached when the target status's ShowOnFormType JSON holds a
                        // "showOnFormType" array with exactly one entry, "approver", and the
                        // approver and requester ids on the request are equal. A value that is not
                        // valid JSON, or one without that property, throws from the parse, and the
                        // exception goes to the caller.
                        res.Message = "Insufficient Privileges";
                        res.HelpMessage = Helper.Status.failed;
                        return res;
                    }
                }

                //Validation 3 : if we are trying to go back from a different state other than what is allowed from the current state
                List<int> showifinstate = JObject.Parse(requestStatusFromDB.Showifinstate)["showIfInState"].Select(y => int.Parse(y.ToString())).ToList();
                // Transition check: the target status's Showifinstate JSON lists in
                // "showIfInState" the statuses it may be reached from. If a target lists [4, 3], a
                // request now in status 4 passes, while one in status 7 gets "Invalid Operation.".
                // Each entry must parse as an int or the call throws.
                if(!showifinstate.Contains(currentLeaveInDB.fk_RequestStatus))
                {
                    res.Message = "Invalid Operation.";
                    res.HelpMessage = Helper.Status.failed;
                    return res;
                }
                
            }
                
            // An empty result is returned when every check passes; callers treat the absence of a
            // failed HelpMessage as success.
            return res;
        }
        
        /// <summary>
        /// Same data-mapper pattern as GetShiftDetails, but with the update-shift stored procedure
        /// and the update details as data. The action is still the get member name.
        /// </summary>
        public static DTO_DataMapperBlob UpdateShiftsFlag(DTO_User userContext, DTO_ShiftUpdate updateDetails)
        {
            DTO_keyValues keyvalue = new DTO_keyValues();
            keyvalue.key = LeaveManagerDAL.GetUpdateShiftStoredProc();
            keyvalue.data = updateDetails;
            keyvalue.action = Helper.DataMapperToolAction.get.ToString();
            DTO_DataMapperBlob result = new DTO_DataMapperBlob()
            {
                Value = AppDimensionBL.DataMapperAction(keyvalue, userContext)
            };
            return result;
        }

        /// <summary>
        /// Loads the provider metadata again on each call into a local that hides the static field,
        /// so a changed ProviderId setting takes effect without running Initialize again. Returns
        /// null when no field matches the setting.
        /// </summary>
        public static DTO_ProviderDetails GetProviderDetails(int key)
        {
            DTO_MetaDataField providerMetadata = MetaDataDAL.GetMetaDataFieldWithFieldKey(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "0")));
            if(providerMetadata !=null)
            return LeaveManagerDAL.GetProviderDetails(providerMetadata.TableName, providerMetadata.DimensionTableJoinKey, key);
            return null;
        }

        /// <summary>
        /// Builds key/value pairs from every provider, with the provider key as a string and the
        /// full name as the value. Returns an empty list, never null, when the metadata or the
        /// providers are missing.
        /// </summary>
        public static List<KVPair> GetRequesters()
        {
            List<KVPair> requesters = new List<KVPair>();
            DTO_MetaDataField providerMetadata = MetaDataDAL.GetMetaDataFieldWithFieldKey(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderId", "0")));
            if (providerMetadata != null)
            {
                List<DTO_ProviderDetails> Providers = LeaveManagerDAL.GetAllProviders(providerMetadata);
                if (Providers != null && Providers.Count > 0)
                {
                    foreach( var provider in Providers)
                    {
                        KVPair requester = new KVPair();
                        requester.key = provider.ProviderKey.ToString();
                        requester.value = provider.FullName;
                        requesters.Add(requester);
                    }
                }
            }
            return requesters;
        }

        /// <summary>
        /// Checks the users in list order and returns the first one that has an attribute for the
        /// ProviderLocationId field, with userId set on that attribute. For ids [3, 8], where only
        /// user 8 has a location, user 8's attribute is returned. An empty list or no match gives
        /// null.
        /// </summary>
        public static DTO_UserAttribute GetUserWithDutyLocation(List<int> usersIds)
        {
            DTO_UserAttribute empAttribute = null;
            foreach (var id in usersIds)
            {
                DTO_User userContext = UserBL.GetUserById(id);
                empAttribute = userContext.GetUserAttributes(Helper.ConvertToInt32(AppSettingBL.GetAppSetting("ProviderLocationId", "-1"))).FirstOrDefault(); 
                if(empAttribute !=null)
                {
                    empAttribute.userId = id;
                    return empAttribute;
                }
            }

            return empAttribute;
        }
    }
}
