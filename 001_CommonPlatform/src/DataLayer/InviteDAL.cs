using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The colleagues that users invited (Invitees) and each invitation's history (InviteeStatusHistory).
    /// </summary>
    public class InviteDAL : BaseDAL
    {
        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Invitees", @"CREATE TABLE [Invitees] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [InvitedBy] INT NOT NULL,
                [FirstName] NVARCHAR(50) NOT NULL,
                [LastName] NVARCHAR(50) NOT NULL,
                [EmailAddress] NVARCHAR(100) NOT NULL,
                [Status] NVARCHAR(64) NOT NULL,
                [LastInvitedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("InviteeStatusHistory", @"CREATE TABLE [InviteeStatusHistory] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [InviteeId] INT NOT NULL,
                [Status] NVARCHAR(64) NOT NULL,
                [CreatedOn] DATETIME NOT NULL)");
        }

        public List<DTO_Invitee> GetInvitees(int userId)
        {
            return Query<DTO_Invitee>(@"SELECT [Id], [FirstName], [LastName], [EmailAddress], [Status], [LastInvitedOn]
                                        FROM [Invitees] WHERE [InvitedBy] = @userId ORDER BY [LastInvitedOn] DESC",
                new Dictionary<string, object> { { "userId", userId } });
        }

        /// <summary>
        /// The id of the user's earlier invite of the address; 0 when there is none.
        /// </summary>
        public int GetInviteDetails(int userId, InviteDetails invite)
        {
            return Query<int?>("SELECT [Id] FROM [Invitees] WHERE [InvitedBy] = @userId AND [EmailAddress] = @emailAddress",
                new Dictionary<string, object> { { "userId", userId }, { "emailAddress", invite.EmailAddress } }).FirstOrDefault() ?? 0;
        }

        public int SendInvite(int userId, InviteDetails invite, string status)
        {
            int inviteeId = ExecuteAndReturnIdentity(@"INSERT INTO [Invitees] ([InvitedBy], [FirstName], [LastName], [EmailAddress], [Status], [LastInvitedOn])
                                                       VALUES (@userId, @firstName, @lastName, @emailAddress, @status, @now)",
                new Dictionary<string, object>
                {
                    { "userId", userId }, { "firstName", invite.FirstName }, { "lastName", invite.LastName },
                    { "emailAddress", invite.EmailAddress }, { "status", status }, { "now", DateTime.Now }
                });
            AddHistory(inviteeId, status);
            return inviteeId;
        }

        public int ReInvite(int inviteeId, InviteDetails invite, string status)
        {
            Execute("UPDATE [Invitees] SET [FirstName] = @firstName, [LastName] = @lastName, [Status] = @status, [LastInvitedOn] = @now WHERE [Id] = @inviteeId",
                new Dictionary<string, object>
                {
                    { "inviteeId", inviteeId }, { "firstName", invite.FirstName }, { "lastName", invite.LastName }, { "status", status }, { "now", DateTime.Now }
                });
            AddHistory(inviteeId, status);
            return inviteeId;
        }

        public void UpdateInviteeStatus(string emailAddress, string status)
        {
            foreach (int inviteeId in Query<int>("SELECT [Id] FROM [Invitees] WHERE [EmailAddress] = @emailAddress", new Dictionary<string, object> { { "emailAddress", emailAddress } }))
            {
                Execute("UPDATE [Invitees] SET [Status] = @status WHERE [Id] = @inviteeId", new Dictionary<string, object> { { "inviteeId", inviteeId }, { "status", status } });
                AddHistory(inviteeId, status);
            }
        }

        private static void AddHistory(int inviteeId, string status)
        {
            Execute("INSERT INTO [InviteeStatusHistory] ([InviteeId], [Status], [CreatedOn]) VALUES (@inviteeId, @status, @now)",
                new Dictionary<string, object> { { "inviteeId", inviteeId }, { "status", status }, { "now", DateTime.Now } });
        }
    }
}
