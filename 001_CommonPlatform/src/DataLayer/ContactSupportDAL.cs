using System;
using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The messages sent to support through the contact form (ContactSupport).
    /// </summary>
    public class ContactSupportDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("ContactSupport", @"CREATE TABLE [ContactSupport] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [FullName] NVARCHAR(100) NOT NULL,
                [EmailAddress] NVARCHAR(100) NOT NULL,
                [PhoneNumber] NVARCHAR(30) NULL,
                [Organization] NVARCHAR(100) NULL,
                [Message] NVARCHAR(MAX) NOT NULL,
                [CreatedOn] DATETIME NOT NULL)");
        }

        public static int AddContactSupport(Request_ContactSupport request)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [ContactSupport] ([FullName], [EmailAddress], [PhoneNumber], [Organization], [Message], [CreatedOn])
                                              VALUES (@fullName, @emailAddress, @phoneNumber, @organization, @message, @createdOn)",
                new Dictionary<string, object>
                {
                    { "fullName", request.FullName }, { "emailAddress", request.EmailAddress }, { "phoneNumber", request.PhoneNumber },
                    { "organization", request.Organization }, { "message", request.Message }, { "createdOn", DateTime.Now }
                });
        }
    }
}
