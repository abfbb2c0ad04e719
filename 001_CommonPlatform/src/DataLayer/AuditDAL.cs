using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The audit trail (Audit) and the activity log (Activity, with its dimension dim_ActivityType).
    /// </summary>
    public class AuditDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Audit", @"CREATE TABLE [Audit] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [SessionId] NVARCHAR(128) NULL,
                [AuditType] NVARCHAR(64) NOT NULL,
                [AuditMessage] NVARCHAR(MAX) NULL,
                [IPAddress] NVARCHAR(64) NULL,
                [AuditedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("Activity", @"CREATE TABLE [Activity] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [ActivityType] INT NOT NULL,
                [ActivityMessage] NVARCHAR(MAX) NULL,
                [AuditedOn] DATETIME NOT NULL,
                [Available] BIT NOT NULL DEFAULT (1),
                [IPAddress] NVARCHAR(64) NULL,
                [SessionId] NVARCHAR(128) NULL,
                [DeploymentVersion] NVARCHAR(64) NULL,
                [Dur_millis] DECIMAL(18, 2) NULL)");
            SchemaInitHelper.check_create_table("dim_ActivityType", @"CREATE TABLE [dim_ActivityType] (
                [_key] INT PRIMARY KEY,
                [ETLMatchValue] NVARCHAR(64) NOT NULL)");
            foreach (ActivityType activityType in Enum.GetValues(typeof(ActivityType)))
            {
                Execute(@"INSERT INTO [dim_ActivityType] ([_key], [ETLMatchValue])
                          SELECT @key, @name WHERE NOT EXISTS (SELECT 1 FROM [dim_ActivityType] WHERE [_key] = @key)",
                    new Dictionary<string, object> { { "key", (int)activityType }, { "name", activityType.ToString() } });
            }
        }

        public static int AddAudit(DTO_Audit audit)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [Audit] ([UserId], [SessionId], [AuditType], [AuditMessage], [IPAddress], [AuditedOn])
                                              VALUES (@userId, @sessionId, @auditType, @auditMessage, @ipAddress, @auditedOn)",
                new Dictionary<string, object>
                {
                    { "userId", audit.UserId }, { "sessionId", audit.SessionId }, { "auditType", audit.AuditType.ToString() },
                    { "auditMessage", audit.AuditMessage }, { "ipAddress", audit.IPAddress }, { "auditedOn", DateTime.Now }
                });
        }

        public static void AddActivity(List<DTO_ActivityAudit> activities, string deploymentVersion)
        {
            foreach (DTO_ActivityAudit activity in activities)
            {
                Execute(@"INSERT INTO [Activity] ([UserId], [ActivityType], [ActivityMessage], [AuditedOn], [Available], [IPAddress], [SessionId], [DeploymentVersion], [Dur_millis])
                          VALUES (@userId, @activityType, @activityMessage, @auditedOn, @available, @ipAddress, @sessionId, @deploymentVersion, @durMillis)",
                    new Dictionary<string, object>
                    {
                        { "userId", activity.UserId }, { "activityType", (int)activity.ActivityType }, { "activityMessage", activity.ActivityMessage },
                        { "auditedOn", activity.AuditedOn }, { "available", activity.Available }, { "ipAddress", activity.IPAddress },
                        { "sessionId", activity.SessionId }, { "deploymentVersion", deploymentVersion }, { "durMillis", activity.ApiActiveTime }
                    });
            }
        }

        /// <summary>
        /// One page of the audit trail, newest first, of one user (or all: -1), in a period and with words of the message.
        /// </summary>
        public List<DTO_AuditDetails> GetAuditData(DTO_AuditFilter filter)
        {
            var parameters = new Dictionary<string, object>
            {
                { "userId", filter.AuditUser }, { "skip", (filter.PageNumber - 1) * filter.PageSize }, { "take", filter.PageSize }
            };
            string where = "WHERE (@userId = -1 OR [UserId] = @userId)";
            if (filter.AuditFrom.HasValue)
            {
                where += " AND [AuditedOn] >= @auditFrom";
                parameters.Add("auditFrom", filter.AuditFrom.Value);
            }
            if (filter.AuditTo.HasValue)
            {
                where += " AND [AuditedOn] <= @auditTo";
                parameters.Add("auditTo", filter.AuditTo.Value);
            }
            if (!string.IsNullOrEmpty(filter.AuditMessage))
            {
                where += " AND [AuditMessage] LIKE @auditMessage";
                parameters.Add("auditMessage", "%" + filter.AuditMessage + "%");
            }
            return Query<DTO_AuditDetails>("SELECT [Id], [UserId], [AuditType], [AuditMessage], [AuditedOn] FROM [Audit] " + where +
                " ORDER BY [AuditedOn] DESC, [Id] DESC OFFSET @skip ROWS FETCH NEXT @take ROWS ONLY", parameters);
        }

        public static bool CleanupActivityLogsTable(int olderThanDays)
        {
            Execute("DELETE FROM [Activity] WHERE [AuditedOn] < @before",
                new Dictionary<string, object> { { "before", DateTime.Now.AddDays(-olderThanDays) } });
            return true;
        }
    }
}
