using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The audit of what users do in the content guide (ContentGuideAudit).
    /// </summary>
    public class ContentGuideAuditDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("ContentGuideAudit", @"CREATE TABLE [ContentGuideAudit] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] NVARCHAR(128) NOT NULL,
                [SessionId] NVARCHAR(128) NULL,
                [AuditType] INT NOT NULL,
                [AuditMessage] NVARCHAR(MAX) NULL,
                [AuditedOn] DATETIME NOT NULL,
                [Source] NVARCHAR(256) NULL)");
        }

        /// <summary>
        /// Writes the audit record; its id.
        /// </summary>
        public static int AddContentGuideAudit(DTO_ContentGuideAudit audit)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [ContentGuideAudit] ([UserId], [SessionId], [AuditType], [AuditMessage], [AuditedOn], [Source])
                                              VALUES (@userId, @sessionId, @auditType, @auditMessage, @auditedOn, @source)",
                new Dictionary<string, object> { { "userId", audit.UserId }, { "sessionId", audit.SessionId }, { "auditType", (int)audit.AuditType },
                    { "auditMessage", audit.AuditMessage }, { "auditedOn", audit.AuditedOn }, { "source", audit.Source } });
        }
    }
}
