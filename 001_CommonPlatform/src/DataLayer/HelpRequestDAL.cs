using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Help requests (HelpRequest), the users who watch each (HelpRequestWatchers) and the log of changes to them
    /// (HelpRequestTransactionLog). A request's attachments are its notes of the attachment type (HelpComment).
    /// </summary>
    public class HelpRequestDAL : BaseDAL
    {
        private const string RequestColumns = @"r.[Id], r.[HelpRequestGuid], r.[Subject], r.[Description], r.[CreatorId], r.[AssignedTo], r.[Status], r.[Priority], r.[TypeOfRequest],
                                                r.[FunctionalArea], r.[EstimatedCompletion], r.[ActualCompletionDate], r.[EstimatedHours], r.[actual_hours], r.[percentage_completion],
                                                r.[CreatedOn], u.[FirstName], u.[LastName]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("HelpRequest", @"CREATE TABLE [HelpRequest] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [HelpRequestGuid] NVARCHAR(64) NOT NULL,
                [Subject] NVARCHAR(100) NOT NULL,
                [Description] NVARCHAR(MAX) NOT NULL,
                [CreatorId] INT NOT NULL,
                [AssignedTo] INT NOT NULL DEFAULT (0),
                [Status] INT NOT NULL DEFAULT (0),
                [Priority] INT NOT NULL DEFAULT (0),
                [TypeOfRequest] INT NOT NULL DEFAULT (0),
                [FunctionalArea] INT NOT NULL DEFAULT (-1),
                [EstimatedCompletion] DATETIME NULL,
                [ActualCompletionDate] DATETIME NULL,
                [EstimatedHours] INT NULL,
                [actual_hours] INT NULL,
                [percentage_completion] INT NULL,
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedById] INT NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("HelpRequestWatchers", @"CREATE TABLE [HelpRequestWatchers] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [HelpRequestId] INT NOT NULL,
                [UserId] INT NOT NULL)");
            SchemaInitHelper.check_create_table("HelpRequestTransactionLog", @"CREATE TABLE [HelpRequestTransactionLog] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [HelpRequestId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [Action] NVARCHAR(256) NULL,
                [Details] NVARCHAR(MAX) NULL,
                [Field] NVARCHAR(128) NULL,
                [OldData] NVARCHAR(MAX) NULL,
                [NewData] NVARCHAR(MAX) NULL,
                [CreatedOn] DATETIME NOT NULL)");
            HelpCommentDAL.Initialize();
            // the option menus of a request: functional areas and types of request (filled by the site), progress and priority
            foreach (string table in new[] { "dim_functionalarea", "dim_progress", "dim_tor", "dim_requestpriority" })
                SchemaInitHelper.check_create_table(table, "CREATE TABLE [" + table + "] ([_key] INT PRIMARY KEY, [FriendlyName] NVARCHAR(128) NOT NULL)");
            void Fill(string table, IEnumerable<Enum> values)
            {
                foreach (Enum value in values)
                    SchemaInitHelper.check_insert_row_exist(table, "_key", Convert.ToInt32(value).ToString(), "INSERT INTO [" + table + "] ([_key], [FriendlyName]) VALUES (@key, @name)",
                        new Dictionary<string, object> { { "key", Convert.ToInt32(value) }, { "name", value.ToString() } });
            }
            Fill("dim_progress", Enum.GetValues<Helper.HelpRequestStatus>().Cast<Enum>());
            Fill("dim_requestpriority", Enum.GetValues<Helper.RequestPriority>().Where(v => v != Helper.RequestPriority.Undefined).Cast<Enum>());
        }

        /// <summary>
        /// Writes a new help request, assigned to its creator until someone takes it, with its description as its first note
        /// and its attachments as attachment notes; its id.
        /// </summary>
        public static int AddHelpRequest(DTO_HelpRequest request, DTO_User user)
        {
            int id = ExecuteAndReturnIdentity(@"INSERT INTO [HelpRequest] ([HelpRequestGuid], [Subject], [Description], [CreatorId], [Status], [Priority], [TypeOfRequest], [FunctionalArea],
                                                    [AssignedTo], [CreatedOn], [LastUpdatedById], [LastUpdatedOn])
                                                VALUES (@guid, @subject, @description, @creatorId, @status, @priority, @typeOfRequest, @functionalArea, @creatorId, @now, @userId, @now)",
                new Dictionary<string, object> { { "guid", request.helpRequestGuid }, { "subject", request.Subject }, { "description", request.Description },
                    { "creatorId", request.CreatorId > 0 ? request.CreatorId : user.Id }, { "status", request.status }, { "priority", (int)request.priority },
                    { "typeOfRequest", request.typeOfRequest }, { "functionalArea", request.functionalArea }, { "now", request.CurrTime }, { "userId", user.Id } });
            HelpCommentDAL.CreateNewHelpRequestComment(new DTO_HelpComment { HelpRequestId = id, UserId = user.Id, NoteGuid = Guid.NewGuid().ToString(), noteType = Helper.NoteType.text,
                Note = request.Description != null && request.Description.Length > 4000 ? request.Description.Substring(0, 4000) : request.Description, CreatedOn = request.CurrTime }, user);
            string[] guids = request.attachmentGuids ?? new string[0];
            for (int i = 0; i < guids.Length; i++)
                HelpCommentDAL.CreateNewHelpRequestComment(new DTO_HelpComment { HelpRequestId = id, UserId = user.Id, NoteGuid = guids[i], noteType = Helper.NoteType.Attachment,
                    Note = request.attachmentNotes != null && i < request.attachmentNotes.Length ? request.attachmentNotes[i] : null, CreatedOn = request.CurrTime }, user);
            return id;
        }

        /// <summary>
        /// A help request with its assignee's name; null when there is none.
        /// </summary>
        public static DTO_HelpRequest GetSingularHelpRequest(int id, DTO_User user)
        {
            return Query<DTO_HelpRequest>("SELECT " + RequestColumns + " FROM [HelpRequest] r LEFT JOIN [Users] u ON u.[Id] = r.[AssignedTo] WHERE r.[Id] = @id",
                new Dictionary<string, object> { { "id", id } }).FirstOrDefault();
        }

        public static bool UpdateHelpRequest(DTO_HelpRequest request, DTO_User user)
        {
            return Execute(@"UPDATE [HelpRequest] SET [Subject] = @subject, [Description] = @description, [AssignedTo] = @assignedTo, [Status] = @status, [Priority] = @priority,
                                 [TypeOfRequest] = @typeOfRequest, [FunctionalArea] = @functionalArea, [EstimatedCompletion] = @estimatedCompletion, [ActualCompletionDate] = @actualCompletion,
                                 [EstimatedHours] = @estimatedHours, [actual_hours] = @actualHours, [percentage_completion] = @percentage, [LastUpdatedById] = @userId, [LastUpdatedOn] = @now
                             WHERE [Id] = @id",
                new Dictionary<string, object> { { "subject", request.Subject }, { "description", request.Description }, { "assignedTo", request.assignedTo }, { "status", request.status },
                    { "priority", (int)request.priority }, { "typeOfRequest", request.typeOfRequest }, { "functionalArea", request.functionalArea },
                    { "estimatedCompletion", request.estimatedCompletion }, { "actualCompletion", request.actualCompletionDate }, { "estimatedHours", request.estimatedHours },
                    { "actualHours", request.actual_hours }, { "percentage", request.percentage_completion }, { "userId", user.Id }, { "now", DateTime.Now }, { "id", request.Id } }) > 0;
        }

        public static int LogTransaction(DTO_HelpRequestTransactionLogItem item)
        {
            return Execute(@"INSERT INTO [HelpRequestTransactionLog] ([HelpRequestId], [UserId], [Action], [Details], [Field], [OldData], [NewData], [CreatedOn])
                             VALUES (@helpRequestId, @userId, @action, @details, @field, @oldData, @newData, @now)",
                new Dictionary<string, object> { { "helpRequestId", item.HelpRequestId }, { "userId", item.UserId }, { "action", item.action }, { "details", item.details },
                    { "field", item.field }, { "oldData", item.oldData }, { "newData", item.newData }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// Makes the user a watcher of the request (a user, once); the rows written.
        /// </summary>
        public static int addHelpRequestWatcher(int helpRequestId, int userId)
        {
            return userId <= 0 ? 0 : Execute(@"INSERT INTO [HelpRequestWatchers] ([HelpRequestId], [UserId]) SELECT @helpRequestId, @userId
                                               WHERE NOT EXISTS (SELECT 1 FROM [HelpRequestWatchers] WHERE [HelpRequestId] = @helpRequestId AND [UserId] = @userId)",
                new Dictionary<string, object> { { "helpRequestId", helpRequestId }, { "userId", userId } });
        }

        public static bool deleteHelpRequestWatcher(int helpRequestId, int userId)
        {
            return Execute("DELETE FROM [HelpRequestWatchers] WHERE [HelpRequestId] = @helpRequestId AND [UserId] = @userId",
                new Dictionary<string, object> { { "helpRequestId", helpRequestId }, { "userId", userId } }) > 0;
        }

        public static List<int> getWatchingUsers(int helpRequestId)
        {
            return Query<int>("SELECT [UserId] FROM [HelpRequestWatchers] WHERE [HelpRequestId] = @helpRequestId ORDER BY [Id]",
                new Dictionary<string, object> { { "helpRequestId", helpRequestId } });
        }
    }
}
