using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Notifications (Notification): what happened to which object, by whom, for which recipient, until when.
    /// </summary>
    public class NotificationDAL_New : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Notification", @"CREATE TABLE [Notification] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [ObjectId] INT NOT NULL,
                [ObjectType] INT NOT NULL,
                [Action] INT NOT NULL,
                [Message] NVARCHAR(MAX) NULL,
                [IssuerId] INT NOT NULL,
                [RecipientId] INT NOT NULL,
                [RecipientType] INT NOT NULL,
                [IncludeInEmail] NVARCHAR(1) NULL,
                [CreatedOn] DATETIME NOT NULL,
                [UpdatedOn] DATETIME NOT NULL,
                [ExpiredBy] DATETIME NOT NULL)");
        }

        /// <summary>
        /// Records a notification; its id.
        /// </summary>
        public int CreateNewNotification(DTO_NewNotification notification)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [Notification] ([ObjectId], [ObjectType], [Action], [Message], [IssuerId], [RecipientId], [RecipientType], [IncludeInEmail],
                                                  [CreatedOn], [UpdatedOn], [ExpiredBy])
                                              VALUES (@objectId, @objectType, @action, @message, @issuerId, @recipientId, @recipientType, @includeInEmail, @createdOn, @updatedOn, @expiredBy)",
                new Dictionary<string, object>
                {
                    { "objectId", notification.ObjectId }, { "objectType", (int)notification.ObjectType }, { "action", (int)notification.Action },
                    { "message", notification.Message }, { "issuerId", notification.IssuerId }, { "recipientId", notification.RecipientId },
                    { "recipientType", (int)notification.RecipientType }, { "includeInEmail", notification.IncludeInEmail }, { "createdOn", notification.CreatedOn },
                    { "updatedOn", notification.UpdatedOn }, { "expiredBy", notification.ExpiredBy }
                });
        }
    
        /// <summary>
        /// The notifications, not expired, addressed to the user or to the user's role, newest first; one on a workspace that
        /// carries no message reads who did what to which workspace.
        /// </summary>
        public static List<DTO_DataNotification> GetNotifications(int userId)
        {
            return Query<DTO_DataNotification>(@"SELECT n.[Id], @userId AS UserId, n.[CreatedOn], 1 AS DeliveredToUser, 0 AS ReadByUser,
                                                        COALESCE(n.[Message], CASE WHEN d.[Id] IS NOT NULL THEN CONCAT(i.[DisplayName], ' ',
                                                            CASE n.[Action] WHEN @share THEN 'shared' WHEN @new THEN 'created' ELSE 'updated' END, ' the workspace ', d.[Name]) END) AS TargetText
                                                 FROM [Notification] n LEFT JOIN [Users] i ON i.[Id] = n.[IssuerId]
                                                    LEFT JOIN [DashBoard] d ON n.[ObjectType] = @workspace AND d.[Id] = n.[ObjectId]
                                                 WHERE n.[ExpiredBy] > @now AND ((n.[RecipientType] = @user AND n.[RecipientId] = @userId)
                                                    OR (n.[RecipientType] = @role AND n.[RecipientId] = (SELECT [RoleId] FROM [Users] WHERE [Id] = @userId))) ORDER BY n.[CreatedOn] DESC, n.[Id] DESC",
                new Dictionary<string, object> { { "userId", userId }, { "now", DateTime.Now }, { "user", (int)NotificationRecipientType.User }, { "role", (int)NotificationRecipientType.Role },
                    { "workspace", (int)NotificationObjectType.Workspace }, { "share", (int)NotificationAction.Share }, { "new", (int)NotificationAction.New } });
        }
    }
}
