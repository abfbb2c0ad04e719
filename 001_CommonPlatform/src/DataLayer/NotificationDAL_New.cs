using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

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
    }
}
