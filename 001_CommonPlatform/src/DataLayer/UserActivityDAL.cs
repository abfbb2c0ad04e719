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
    /// The browsers that users sign in from (UserBrowserDetails), one row per user and browser fingerprint.
    /// </summary>
    public class UserActivityDAL : BaseDAL
    {
        public static void Initialize_UserBrowserDetailsSchema()
        {
            SchemaInitHelper.check_create_table("UserBrowserDetails", @"CREATE TABLE [UserBrowserDetails] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [UserAgent] NVARCHAR(MAX) NULL,
                [IsMobile] BIT NOT NULL DEFAULT (0),
                [ScreenResolution] NVARCHAR(64) NULL,
                [Fingerprint] BIGINT NOT NULL,
                [BrowserName] NVARCHAR(128) NULL,
                [Engine] NVARCHAR(128) NULL,
                [BrowserMajorVersion] INT NULL,
                [BrowserVersion] NVARCHAR(64) NULL,
                [OSName] NVARCHAR(128) NULL,
                [OSVersion] NVARCHAR(64) NULL,
                [CreatedOn] DATETIME NOT NULL)");
        }

        public static bool CheckUserDetailsExistsInUserBrowserDetails(int userId, long fingerPrint)
        {
            return Query<int>("SELECT COUNT(*) FROM [UserBrowserDetails] WHERE [UserId] = @userId AND [Fingerprint] = @fingerprint",
                new Dictionary<string, object> { { "userId", userId }, { "fingerprint", fingerPrint } }).First() > 0;
        }

        public static void CreateBrowserDetails(List<DTO_UserBrowserDetails> browserDetails)
        {
            foreach (DTO_UserBrowserDetails details in browserDetails)
            {
                Execute(@"INSERT INTO [UserBrowserDetails] ([UserId], [UserAgent], [IsMobile], [ScreenResolution], [Fingerprint], [BrowserName], [Engine], [BrowserMajorVersion], [BrowserVersion], [OSName], [OSVersion], [CreatedOn])
                          VALUES (@userId, @userAgent, @isMobile, @screenResolution, @fingerprint, @browserName, @engine, @browserMajorVersion, @browserVersion, @osName, @osVersion, @createdOn)",
                    new Dictionary<string, object>
                    {
                        { "userId", details.UserId }, { "userAgent", details.UserAgent }, { "isMobile", details.IsMobile },
                        { "screenResolution", details.ScreenResolution }, { "fingerprint", details.Fingerprint }, { "browserName", details.BrowserName },
                        { "engine", details.Engine }, { "browserMajorVersion", details.BrowserMajorVersion }, { "browserVersion", details.BrowserVersion },
                        { "osName", details.OSName }, { "osVersion", details.OSVersion }, { "createdOn", DateTime.Now }
                    });
            }
        }

        /// <summary>
        /// Marks the user's browser as seen now.
        /// </summary>
        public static Task<int> UpdateCreatedOnBrowserDetails(DTO_UserBrowserDetails details)
        {
            return Task.FromResult(Execute("UPDATE [UserBrowserDetails] SET [CreatedOn] = @createdOn WHERE [UserId] = @userId AND [Fingerprint] = @fingerprint",
                new Dictionary<string, object> { { "createdOn", DateTime.Now }, { "userId", details.UserId }, { "fingerprint", details.Fingerprint } }));
        }
    }
}
