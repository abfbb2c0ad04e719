using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The workload manager: requests for reading capacity at a site (WLM_Request), their comments (WLM_Comment), the sites
    /// (WLM_Site) and the lists of statuses, modalities, priorities and request types; the capacity modeler is the stored
    /// procedure that the CapacityModeler setting names.
    /// </summary>
    public class WorkloadManagerDAL : BaseDAL
    {
        private const string RequestColumns = @"r.[id], r.[requestStatus], r.[effectiveRequesterId], r.[actualRequesterId], r.[approverUserId], r.[modifiedByUserId], r.[siteId], r.[priority],
            r.[requestType], r.[examTypeCode], r.[callbackNumber], r.[startingDateTime], r.[endingDateTime], r.[TZCode], r.[reqMon], r.[reqTue], r.[reqWed], r.[reqThu], r.[reqFri],
            r.[reqSat], r.[reqSun], r.[PF_Count], r.[MR_Count], r.[MG_Count], r.[CT_Count], r.[US_Count], r.[OT_Count], r.[requestSummary], r.[comment], r.[isDeleted],
            r.[ts_creationDateTime], r.[ts_modificationDateTime], st.[status] AS Status, p.[priorityName], si.[SiteName] AS siteName,
            e.[FirstName] AS effectiveReqesterFirstName, e.[LastName] AS effectiveRequesterLastName, e.[EmailAddress] AS effectiveRequesterEmailAddress,
            a.[FirstName] AS actualReqesterFirstName, a.[LastName] AS actualRequesterLastName, a.[EmailAddress] AS actualRequesterEmailAddress,
            ap.[FirstName] AS ApproverFirstName, ap.[LastName] AS ApproverLastName, ap.[EmailAddress] AS ApproveEmailAddress,
            m.[FirstName] AS ModifierFirstName, m.[LastName] AS ModifierLastName, m.[EmailAddress] AS ModifierEmailAddress
            FROM [WLM_Request] r LEFT JOIN [WLM_Status] st ON st.[id] = r.[requestStatus] LEFT JOIN [WLM_Priority] p ON p.[id] = r.[priority]
            LEFT JOIN [WLM_Site] si ON si.[Id] = r.[siteId] LEFT JOIN [Users] e ON e.[Id] = r.[effectiveRequesterId] LEFT JOIN [Users] a ON a.[Id] = r.[actualRequesterId]
            LEFT JOIN [Users] ap ON ap.[Id] = r.[approverUserId] LEFT JOIN [Users] m ON m.[Id] = r.[modifiedByUserId]";

        private static readonly string[] WrittenColumns = { "requestStatus", "effectiveRequesterId", "actualRequesterId", "approverUserId", "modifiedByUserId", "siteId", "priority",
            "requestType", "examTypeCode", "callbackNumber", "startingDateTime", "endingDateTime", "TZCode", "reqMon", "reqTue", "reqWed", "reqThu", "reqFri", "reqSat", "reqSun",
            "PF_Count", "MR_Count", "MG_Count", "CT_Count", "US_Count", "OT_Count", "requestSummary", "comment", "isDeleted", "ts_creationDateTime", "ts_modificationDateTime" };

        public static void Initialize(string moreinfo)
        {
            SchemaInitHelper.check_create_table("WLM_Request", @"CREATE TABLE [WLM_Request] (
                [id] INT IDENTITY(1,1) PRIMARY KEY, [requestStatus] INT NOT NULL, [effectiveRequesterId] INT NOT NULL, [actualRequesterId] INT NOT NULL,
                [approverUserId] INT NOT NULL DEFAULT (0), [modifiedByUserId] INT NOT NULL DEFAULT (0), [siteId] INT NOT NULL, [priority] INT NOT NULL, [requestType] INT NOT NULL,
                [examTypeCode] INT NOT NULL DEFAULT (0), [callbackNumber] NVARCHAR(64) NULL, [startingDateTime] DATETIME NOT NULL, [endingDateTime] DATETIME NOT NULL,
                [TZCode] NVARCHAR(64) NULL, [reqMon] BIT NOT NULL DEFAULT (0), [reqTue] BIT NOT NULL DEFAULT (0), [reqWed] BIT NOT NULL DEFAULT (0), [reqThu] BIT NOT NULL DEFAULT (0),
                [reqFri] BIT NOT NULL DEFAULT (0), [reqSat] BIT NOT NULL DEFAULT (0), [reqSun] BIT NOT NULL DEFAULT (0), [PF_Count] INT NOT NULL DEFAULT (0),
                [MR_Count] INT NOT NULL DEFAULT (0), [MG_Count] INT NOT NULL DEFAULT (0), [CT_Count] INT NOT NULL DEFAULT (0), [US_Count] INT NOT NULL DEFAULT (0),
                [OT_Count] INT NOT NULL DEFAULT (0), [requestSummary] NVARCHAR(MAX) NULL, [comment] NVARCHAR(MAX) NULL, [isDeleted] BIT NOT NULL DEFAULT (0),
                [ts_creationDateTime] DATETIME NOT NULL, [ts_modificationDateTime] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("WLM_Comment", @"CREATE TABLE [WLM_Comment] (
                [id] INT IDENTITY(1,1) PRIMARY KEY, [requestId] INT NOT NULL, [postedById] INT NOT NULL, [Comment] NVARCHAR(MAX) NULL,
                [isDeleted] BIT NOT NULL DEFAULT (0), [ts_creationDateTime] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("WLM_Site", "CREATE TABLE [WLM_Site] ([Id] INT PRIMARY KEY, [SiteName] NVARCHAR(256) NOT NULL, [TzCode] NVARCHAR(64) NULL)");
            SchemaInitHelper.check_create_table("WLM_Status", "CREATE TABLE [WLM_Status] ([id] INT PRIMARY KEY, [status] NVARCHAR(64) NOT NULL)");
            SchemaInitHelper.check_create_table("WLM_Modality", "CREATE TABLE [WLM_Modality] ([id] INT PRIMARY KEY, [modality] NVARCHAR(64) NOT NULL)");
            SchemaInitHelper.check_create_table("WLM_Priority", "CREATE TABLE [WLM_Priority] ([id] INT PRIMARY KEY, [priorityName] NVARCHAR(64) NOT NULL)");
            SchemaInitHelper.check_create_table("WLM_RequestType", "CREATE TABLE [WLM_RequestType] ([id] INT PRIMARY KEY, [requestType] NVARCHAR(64) NOT NULL)");
        }

        /// <summary>
        /// The sites the user may ask for: every site for a user who may act for any location, else those of the user's location attribute.
        /// </summary>
        public static List<DTO_PermittedSite> GetPermittedSites(DTO_User user, int locationMetadataId, bool allSites)
        {
            return Query<DTO_PermittedSite>("SELECT [Id], [SiteName], [TzCode] FROM [WLM_Site]"
                + (allSites ? "" : " WHERE [Id] IN (SELECT [KeyValue] FROM [UserAttributes] WHERE [UserId] = @userId AND [MetaDataId] = @metaDataId)") + " ORDER BY [SiteName]",
                new Dictionary<string, object> { { "userId", user.Id }, { "metaDataId", locationMetadataId } });
        }

        public static List<DTO_WlmStatus> GetWlmStatusList() => Query<DTO_WlmStatus>("SELECT [id], [status] FROM [WLM_Status] ORDER BY [id]");

        public static List<DTO_WlmModality> GetWlmModalityList() => Query<DTO_WlmModality>("SELECT [id], [modality] FROM [WLM_Modality] ORDER BY [id]");

        public static List<DTO_WlmPriorities> GetPrioritiesList() => Query<DTO_WlmPriorities>("SELECT [id], [priorityName] FROM [WLM_Priority] ORDER BY [id]");

        public static List<DTO_WlmRequestType> GetRequestTypeList() => Query<DTO_WlmRequestType>("SELECT [id], [requestType] FROM [WLM_RequestType] ORDER BY [id]");

        /// <summary>
        /// The requests of the sites (of every site when none is given) that are not deleted, of the status (all statuses when
        /// it is negative), newest first.
        /// </summary>
        public static List<DTO_WorkloadRequest> GetWlmList(List<int> siteIds, int statusCode)
        {
            return Query<DTO_WorkloadRequest>("SELECT " + RequestColumns + " WHERE r.[isDeleted] = 0"
                + (siteIds.Count == 0 ? "" : " AND r.[siteId] IN (" + string.Join(",", siteIds.Select(id => (int)id)) + ")")
                + " AND (@status < 0 OR r.[requestStatus] = @status) ORDER BY r.[ts_creationDateTime] DESC", new Dictionary<string, object> { { "status", statusCode } });
        }

        public static DTO_WorkloadRequest GetWlmRecord(int requestId)
        {
            return Query<DTO_WorkloadRequest>("SELECT " + RequestColumns + " WHERE r.[id] = @id", new Dictionary<string, object> { { "id", requestId } }).FirstOrDefault();
        }

        /// <summary>
        /// Writes the request: a new one (its new id set on it) when it has none.
        /// </summary>
        public static int UpdateWlmRecord(DTO_WorkloadRequest request)
        {
            var parameters = WrittenColumns.ToDictionary(column => column, column => typeof(DTO_WorkloadRequest).GetProperty(column).GetValue(request));
            parameters["id"] = request.id;
            if (request.id > 0)
                return Execute("UPDATE [WLM_Request] SET " + string.Join(", ", WrittenColumns.Select(c => "[" + c + "] = @" + c)) + " WHERE [id] = @id", parameters);
            request.id = ExecuteAndReturnIdentity("INSERT INTO [WLM_Request] (" + string.Join(", ", WrittenColumns.Select(c => "[" + c + "]")) + ") VALUES ("
                + string.Join(", ", WrittenColumns.Select(c => "@" + c)) + ")", parameters);
            return 1;
        }

        /// <summary>
        /// Starts the capacity modeler (the CapacityModeler setting's procedure) for the request, not waiting for it.
        /// </summary>
        public static void UpdateCapacityModel(int requestId)
        {
            string procedure = AppSettingDAL.AppSettingValue("CapacityModeler", string.Empty);
            if (string.IsNullOrEmpty(procedure))
                return;
            Task.Run(() =>
            {
                try
                {
                    Execute("EXEC [" + procedure + "] @requestId = @requestId", new Dictionary<string, object> { { "requestId", requestId } });
                }
                catch (Exception e)
                {
                    TracerHelper.Error("Capacity modeler failed for workload request " + requestId + ": " + e.Message, "Platform", "UpdateCapacityModel");
                }
            });
        }

        public static int AddComment(int requestId, int userId, string comment)
        {
            return ExecuteAndReturnIdentity("INSERT INTO [WLM_Comment] ([requestId], [postedById], [Comment], [ts_creationDateTime]) VALUES (@requestId, @userId, @comment, @now)",
                new Dictionary<string, object> { { "requestId", requestId }, { "userId", userId }, { "comment", comment }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The request's comments that are not deleted, newest first, with their writers.
        /// </summary>
        public static List<DTO_wlmComment> GetWlmComments(int requestId)
        {
            return Query<DTO_wlmComment>(@"SELECT c.[id], c.[requestId], c.[postedById], c.[isDeleted], c.[Comment], c.[ts_creationDateTime], u.[FirstName], u.[LastName], u.[EmailAddress]
                                           FROM [WLM_Comment] c LEFT JOIN [Users] u ON u.[Id] = c.[postedById] WHERE c.[requestId] = @requestId AND c.[isDeleted] = 0
                                           ORDER BY c.[ts_creationDateTime] DESC, c.[id] DESC", new Dictionary<string, object> { { "requestId", requestId } });
        }
    }
}
