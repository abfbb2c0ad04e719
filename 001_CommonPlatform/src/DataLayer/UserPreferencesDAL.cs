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
    /// Each user's preferences (UserPreferences): one row per user, one column per preference.
    /// </summary>
    public class UserPreferencesDAL : BaseDAL
    {
        // the favourite workspace is set and read under several names: they all are the one column
        private static readonly Dictionary<UserPreference, string> Columns = new Dictionary<UserPreference, string>
        {
            { UserPreference.DeveloperMode, "DeveloperMode" },
            { UserPreference.FAV_Workspace, "UserFavWorkspace" },
            { UserPreference.UI_WORKSPACE_WORKSPACENAME, "UserFavWorkspace" },
            { UserPreference.UserFavWorkspace, "UserFavWorkspace" },
            { UserPreference.favouriteWorkspace, "UserFavWorkspace" },
            { UserPreference.tempvunumber, "TempVUNumber" },
            { UserPreference.EMAIL_NOTIFICATION_OF_LISTENER_ACTIVITY, "EmailListenerActivity" },
            { UserPreference.EMAIL_NOTIFICATION_OF_NEW_DICT_VALUES_ON_OFF, "EmailNewDictValues" },
            { UserPreference.EMAIL_NOTIFICATION_OF_NEW_NOTES_TO_REVIEW_INVENTORY, "EmailNewNotes" },
            { UserPreference.EMAIL_NOTIFICATION_OPTIONS_ON_OFF, "EmailSummaryReport" },
            { UserPreference.UserPref_CurrentDashBoardId, "CurrentDashBoardId" }
        };

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("UserPreferences", @"CREATE TABLE [UserPreferences] (
                [UserId] INT NOT NULL PRIMARY KEY,
                [DeveloperMode] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [UserFavWorkspace] NVARCHAR(100) NOT NULL DEFAULT ('home'),
                [TempVUNumber] NVARCHAR(100) NOT NULL DEFAULT ('0'),
                [EmailListenerActivity] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [EmailNewDictValues] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [EmailNewNotes] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [EmailSummaryReport] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [CurrentDashBoardId] NVARCHAR(100) NOT NULL DEFAULT ('-1'),
                [ShowHelp] NVARCHAR(1) NOT NULL DEFAULT ('Y'))");
        }

        public static void SetUserPreference(int userId, UserPreference preference, object value)
        {
            EnsureRow(userId);
            Execute("UPDATE [UserPreferences] SET [" + Columns[preference] + "] = @value WHERE [UserId] = @userId",
                new Dictionary<string, object> { { "userId", userId }, { "value", ConvertToString(value) } });
        }

        /// <summary>
        /// The preference's value; null when the user has set no preference yet.
        /// </summary>
        public static string GetPreference(int userId, UserPreference preference)
        {
            return Query<string>("SELECT [" + Columns[preference] + "] FROM [UserPreferences] WHERE [UserId] = @userId",
                new Dictionary<string, object> { { "userId", userId } }).FirstOrDefault();
        }

        public static DTO_UserPreference GetUserPreferenceObject(int userId)
        {
            EnsureRow(userId);
            PreferenceRow row = Query<PreferenceRow>("SELECT * FROM [UserPreferences] WHERE [UserId] = @userId",
                new Dictionary<string, object> { { "userId", userId } }).First();
            return new DTO_UserPreference
            {
                EmailSummaryReport = row.EmailSummaryReport,
                EmailNewNotes = row.EmailNewNotes,
                EmailNewDictValues = row.EmailNewDictValues,
                EmailListenerActivity = row.EmailListenerActivity,
                DeveloperMode = ConvertToBool(row.DeveloperMode),
                UserFavWorkspace = row.UserFavWorkspace,
                CurrentDashBoardId = ConvertToInt32(row.CurrentDashBoardId),
                TempVUNumber = ConvertToInt32(row.TempVUNumber)
            };
        }

        /// <summary>
        /// True the first time that it is asked for a user, false from then on.
        /// </summary>
        public static bool GetAndClearShowHelp(int userId)
        {
            EnsureRow(userId);
            return Execute("UPDATE [UserPreferences] SET [ShowHelp] = 'N' WHERE [UserId] = @userId AND [ShowHelp] = 'Y'",
                new Dictionary<string, object> { { "userId", userId } }) > 0;
        }

        private static void EnsureRow(int userId)
        {
            Execute("INSERT INTO [UserPreferences] ([UserId]) SELECT @userId WHERE NOT EXISTS (SELECT 1 FROM [UserPreferences] WHERE [UserId] = @userId)",
                new Dictionary<string, object> { { "userId", userId } });
        }

        private class PreferenceRow
        {
            public string DeveloperMode { get; set; }
            public string UserFavWorkspace { get; set; }
            public string TempVUNumber { get; set; }
            public string EmailListenerActivity { get; set; }
            public string EmailNewDictValues { get; set; }
            public string EmailNewNotes { get; set; }
            public string EmailSummaryReport { get; set; }
            public string CurrentDashBoardId { get; set; }
        }
    }
}
