using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The leave manager: leave requests (LMS_Request) with their comments (LMS_Comments), request statuses and leave types
    /// (LMS_dim_requeststatus, LMS_dim_vacationtype), providers' shifts (LMS_Shifts), its drill-through set, and the stored
    /// procedures (T-SQL, run as data mapper tools) that read shifts, recommend who can cover and flag shifts for cover.
    /// </summary>
    public class LeaveManagerDAL : BaseDAL
    {
        private const string RequestColumns = @"[Id], [RequesterId], [UserId], [fk_VacationType], [fk_RequestStatus], [fk_DutyLocation], [ts_StartingDateTime], [ts_EndingDateTime],
                                                [ts_CreationDateTime], [ts_ModificationDateTime], [ModifiedByUserId], [ApproverUserId]";

        private static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>
        {
            { "sp_LMS_GetShifts", @"CREATE PROCEDURE [sp_LMS_GetShifts] @json NVARCHAR(MAX) AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @requesterId INT = JSON_VALUE(@json, '$.data.requesterId'), @start DATETIME = JSON_VALUE(@json, '$.data.startDateTime'), @end DATETIME = JSON_VALUE(@json, '$.data.endDateTime');
    SELECT [Id], [ProviderKey], [ShiftStart], [ShiftEnd], [DutyLocation], [NeedsCover] FROM [LMS_Shifts]
    WHERE [ProviderKey] = @requesterId AND [ShiftStart] < @end AND [ShiftEnd] > @start ORDER BY [ShiftStart];
END" },
            { "sp_LMS_GetRecommendations", @"CREATE PROCEDURE [sp_LMS_GetRecommendations] @json NVARCHAR(MAX) AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @requesterId INT = JSON_VALUE(@json, '$.data.requesterId'), @start DATETIME = JSON_VALUE(@json, '$.data.startDateTime'), @end DATETIME = JSON_VALUE(@json, '$.data.endDateTime');
    SELECT DISTINCT s.[ProviderKey] FROM [LMS_Shifts] s WHERE s.[ProviderKey] <> @requesterId
        AND NOT EXISTS (SELECT 1 FROM [LMS_Shifts] o WHERE o.[ProviderKey] = s.[ProviderKey] AND o.[ShiftStart] < @end AND o.[ShiftEnd] > @start)
        AND NOT EXISTS (SELECT 1 FROM [LMS_Request] r WHERE r.[RequesterId] = s.[ProviderKey] AND r.[ts_StartingDateTime] < @end AND r.[ts_EndingDateTime] > @start
            AND r.[fk_RequestStatus] NOT IN (" + (int)Helper.LMS_LeaveRequestStatus.UNAPPROVED + ", " + (int)Helper.LMS_LeaveRequestStatus.CANCELLED + @"));
END" },
            { "sp_LMS_UpdateShifts", @"CREATE PROCEDURE [sp_LMS_UpdateShifts] @json NVARCHAR(MAX) AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @requesterId INT = JSON_VALUE(@json, '$.data.requesterId'), @start DATETIME = JSON_VALUE(@json, '$.data.startDateTime'),
            @end DATETIME = JSON_VALUE(@json, '$.data.endDateTime'), @action INT = JSON_VALUE(@json, '$.data.lmsaction');
    UPDATE [LMS_Shifts] SET [NeedsCover] = CASE WHEN @action = 1 THEN 1 ELSE 0 END
    WHERE [ProviderKey] = @requesterId AND [ShiftStart] < @end AND [ShiftEnd] > @start;
    SELECT @@ROWCOUNT AS [ShiftsUpdated];
END" }
        };

        /// <summary>
        /// The leave manager's tables, with its shifts.
        /// </summary>
        public static void InitializeLMSShiftsSchema()
        {
            SchemaInitHelper.check_create_table("LMS_Request", @"CREATE TABLE [LMS_Request] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [RequesterId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [fk_VacationType] INT NOT NULL,
                [fk_RequestStatus] INT NOT NULL,
                [fk_DutyLocation] INT NOT NULL DEFAULT (0),
                [ts_StartingDateTime] DATETIME NOT NULL,
                [ts_EndingDateTime] DATETIME NOT NULL,
                [ts_CreationDateTime] DATETIME NOT NULL,
                [ts_ModificationDateTime] DATETIME NOT NULL,
                [ModifiedByUserId] INT NOT NULL,
                [ApproverUserId] INT NOT NULL DEFAULT (-1))");
            SchemaInitHelper.check_create_table("LMS_Comments", @"CREATE TABLE [LMS_Comments] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [fk_RequestId] INT NOT NULL,
                [PostedById] INT NOT NULL,
                [UserId] INT NOT NULL,
                [Comment] NVARCHAR(MAX) NULL,
                [ts_CreationDateTime] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("LMS_dim_requeststatus", @"CREATE TABLE [LMS_dim_requeststatus] (
                [_key] INT PRIMARY KEY,
                [FriendlyName] NVARCHAR(64) NOT NULL,
                [Label] NVARCHAR(64) NULL,
                [Showifinstate] NVARCHAR(256) NULL,
                [ShowOnFormType] NVARCHAR(64) NULL)");
            // the statuses are the program's own (Helper.LMS_LeaveRequestStatus): who sets each (requester or approver), from which states;
            // the open requests' report lists RequestPending
            foreach ((Helper.LMS_LeaveRequestStatus status, string name, string setBy, string fromStates) in new[] { (Helper.LMS_LeaveRequestStatus.APPROVED, "Approved", "approver", "4,2"),
                (Helper.LMS_LeaveRequestStatus.UNAPPROVED, "Declined", "approver", "4,1"), (Helper.LMS_LeaveRequestStatus.PENDING, "RequestPending", "requester", "2"),
                (Helper.LMS_LeaveRequestStatus.VACATION_APPROVED, "VacationApproved", "approver", "4"), (Helper.LMS_LeaveRequestStatus.CANCELLED, "Withdrawn", "requester", "4,1,5") })
                SchemaInitHelper.check_insert_row_exist("LMS_dim_requeststatus", "_key", ((int)status).ToString(),
                    "INSERT INTO [LMS_dim_requeststatus] ([_key], [FriendlyName], [Label], [Showifinstate], [ShowOnFormType]) VALUES (@key, @name, @name, @states, @types)",
                    new Dictionary<string, object> { { "key", (int)status }, { "name", name }, { "states", "{\"showIfInState\":[" + fromStates + "]}" },
                        { "types", "{\"showOnFormType\":[\"" + setBy + "\"]}" } });
            SchemaInitHelper.check_create_table("LMS_dim_vacationtype", @"CREATE TABLE [LMS_dim_vacationtype] (
                [_key] INT PRIMARY KEY,
                [FriendlyName] NVARCHAR(64) NOT NULL)");
            SchemaInitHelper.check_create_table("LMS_Shifts", @"CREATE TABLE [LMS_Shifts] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [ProviderKey] INT NOT NULL,
                [DutyLocation] INT NOT NULL DEFAULT (0),
                [ShiftStart] DATETIME NOT NULL,
                [ShiftEnd] DATETIME NOT NULL,
                [NeedsCover] BIT NOT NULL DEFAULT (0))");
            // the leave manager's fields read its tables through the metadata: its requests are a fact table, their statuses and types dimensions
            SchemaInitDAL.AddMetadataTables(("LMS_Request", "Id", "lr", "Fact"), ("LMS_dim_requeststatus", "_key", "lrs", "Dimension"), ("LMS_dim_vacationtype", "_key", "lvt", "Dimension"));
        }

        /// <summary>
        /// Creates the leave manager's stored procedures that are missing.
        /// </summary>
        public static void InitializeLMSStoredProcs()
        {
            foreach (var procedure in Procedures)
                if (Query<int>("SELECT COUNT(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = @name", new Dictionary<string, object> { { "name", procedure.Key } }).First() == 0)
                    Execute(procedure.Value);
        }

        /// <summary>
        /// Adds the Leaves drill-through set (the requests' rows) when there is none.
        /// </summary>
        public static void InitializeLMSDrillthrus(List<DTO_MetadataDrillThruSet> sets, DTO_MetaDataField providerMetadata)
        {
            if (sets.Any(set => set.DrillThruType == "Leaves"))
                return;
            MetadataDrillThruDAL.InsertNewMDS(new DTO_MetadataDrillThruSet
            {
                Id = (Query<int?>("SELECT MAX([Id]) FROM [MetaDataDrillThruSet]").FirstOrDefault() ?? 0) + 1, Name = "Leave Requests", FactGroupName = "Leaves", DrillThruType = "Leaves",
                FromTableQuery = "LMS_Request", DefaultAliasName = "LMS_Request", Visible = true, IsSearchAllowed = true, CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now
            });
        }

        /// <summary>
        /// The data mapper tool that runs the procedure (added when missing); its key.
        /// </summary>
        private static int ToolKey(string procedure, string name)
        {
            var parameters = new Dictionary<string, object> { { "procedure", procedure }, { "name", name } };
            Execute("INSERT INTO [DataMapperTools] ([Value], [Description], [StoredProc]) SELECT @name, @name, @procedure WHERE NOT EXISTS (SELECT 1 FROM [DataMapperTools] WHERE [StoredProc] = @procedure)", parameters);
            return Query<int>("SELECT [key] FROM [DataMapperTools] WHERE [StoredProc] = @procedure", parameters).First();
        }

        public static int GetShiftStoredProc() => ToolKey("sp_LMS_GetShifts", "LMS Shifts");

        public static int GetRecommendationsStoredProc() => ToolKey("sp_LMS_GetRecommendations", "LMS Recommendations");

        public static int GetUpdateShiftStoredProc() => ToolKey("sp_LMS_UpdateShifts", "LMS Update Shifts");

        /// <summary>
        /// Writes the request with its comments; the request with its id (and its comments' ids).
        /// </summary>
        public static DTO_LeaveApplication CreateLeaveRequest(DTO_LeaveApplication request)
        {
            request.Id = ExecuteAndReturnIdentity("INSERT INTO [LMS_Request] (" + RequestColumns.Replace("[Id], ", "") + @") VALUES (@requesterId, @userId, @vacationType, @status, @dutyLocation,
                                                      @start, @end, @created, @modified, @modifiedBy, @approver)", RequestParameters(request));
            AddComments(request);
            return request;
        }

        /// <summary>
        /// Writes the request's changes and its new comments; the rows written.
        /// </summary>
        public static int UpdateLeaveRequest(DTO_LeaveApplication request)
        {
            int rows = Execute(@"UPDATE [LMS_Request] SET [RequesterId] = @requesterId, [fk_VacationType] = @vacationType, [fk_RequestStatus] = @status, [ts_StartingDateTime] = @start,
                                     [ts_EndingDateTime] = @end, [ts_ModificationDateTime] = @modified, [ModifiedByUserId] = @modifiedBy, [ApproverUserId] = @approver
                                 WHERE [Id] = @id", RequestParameters(request));
            if (rows > 0)
                AddComments(request);
            return rows;
        }

        private static Dictionary<string, object> RequestParameters(DTO_LeaveApplication request)
        {
            return new Dictionary<string, object> { { "id", request.Id }, { "requesterId", request.RequesterId }, { "userId", request.UserId }, { "vacationType", request.fk_VacationType },
                { "status", request.fk_RequestStatus }, { "dutyLocation", request.fk_DutyLocation }, { "start", request.ts_StartingDateTime }, { "end", request.ts_EndingDateTime },
                { "created", request.ts_CreationDateTime == default ? DateTime.Now : request.ts_CreationDateTime }, { "modified", request.ts_ModificationDateTime == default ? DateTime.Now : request.ts_ModificationDateTime },
                { "modifiedBy", request.ModifiedByUserId }, { "approver", request.ApproverUserId } };
        }

        private static void AddComments(DTO_LeaveApplication request)
        {
            foreach (DTO_LeaveComments comment in request.Comments ?? new List<DTO_LeaveComments>())
            {
                comment.fk_RequestId = request.Id;
                comment.Id = ExecuteAndReturnIdentity("INSERT INTO [LMS_Comments] ([fk_RequestId], [PostedById], [UserId], [Comment], [ts_CreationDateTime]) VALUES (@requestId, @postedBy, @userId, @comment, @now)",
                    new Dictionary<string, object> { { "requestId", request.Id }, { "postedBy", comment.PostedById }, { "userId", comment.UserId }, { "comment", comment.Comment }, { "now", DateTime.Now } });
            }
        }

        /// <summary>
        /// The request with its comments, oldest first; null when there is none.
        /// </summary>
        public static DTO_LeaveApplication GetLeaveDetails(int requestId)
        {
            DTO_LeaveApplication request = Query<DTO_LeaveApplication>("SELECT " + RequestColumns + " FROM [LMS_Request] WHERE [Id] = @id", new Dictionary<string, object> { { "id", requestId } }).FirstOrDefault();
            if (request != null)
                request.Comments = Query<DTO_LeaveComments>("SELECT [Id], [fk_RequestId], [PostedById], [UserId], [Comment], [ts_CreationDateTime] FROM [LMS_Comments] WHERE [fk_RequestId] = @id ORDER BY [Id]",
                    new Dictionary<string, object> { { "id", requestId } });
            return request;
        }

        /// <summary>
        /// Whether the requester has another request for the same dates.
        /// </summary>
        public static bool CheckifLeaveExists(DTO_LeaveApplication request)
        {
            return Query<int>(@"SELECT COUNT(*) FROM [LMS_Request] WHERE [RequesterId] = @requesterId AND [Id] <> @id
                                AND [ts_StartingDateTime] >= @start AND [ts_StartingDateTime] < @startNext AND [ts_EndingDateTime] >= @end AND [ts_EndingDateTime] < @endNext",
                new Dictionary<string, object> { { "requesterId", request.RequesterId }, { "id", request.Id }, { "start", request.ts_StartingDateTime.Date }, { "startNext", request.ts_StartingDateTime.Date.AddDays(1) },
                    { "end", request.ts_EndingDateTime.Date }, { "endNext", request.ts_EndingDateTime.Date.AddDays(1) } }).First() > 0;
        }

        /// <summary>
        /// The provider of the key in the providers' table (its key column and DisplayName, as the leave manager's fields read it).
        /// </summary>
        public static DTO_ProviderDetails GetProviderDetails(string tableName, string keyColumn, int key)
        {
            return Query<DTO_ProviderDetails>("SELECT [" + keyColumn + "] AS ProviderKey, [DisplayName] AS FullName FROM [" + tableName + "] WHERE [" + keyColumn + "] = @key",
                new Dictionary<string, object> { { "key", key } }).FirstOrDefault();
        }

        public static List<DTO_ProviderDetails> GetAllProviders(DTO_MetaDataField providerMetadata)
        {
            return Query<DTO_ProviderDetails>("SELECT [" + providerMetadata.DimensionTableJoinKey + "] AS ProviderKey, [DisplayName] AS FullName FROM [" + providerMetadata.TableName + "] ORDER BY [DisplayName]");
        }
    }
}
