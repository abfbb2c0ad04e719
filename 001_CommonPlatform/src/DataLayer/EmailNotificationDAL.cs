using System.Collections.Generic;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Whom the nightly notification e-mails go to, and which of their reports they carry.
    /// </summary>
    public class EmailNotificationDAL : BaseDAL
    {
        /// <summary>
        /// The active users, not deleted, who have at least one report to be e-mailed, with their summary-report preference ('N' when unset).
        /// </summary>
        public static List<DTO_EmailNotification> getUsersForNotifications()
        {
            return Query<DTO_EmailNotification>(@"SELECT u.[EmailAddress], u.[ExternalUserEmail], u.[ExternalUserId], COALESCE(p.[EmailSummaryReport], 'N') AS EmailSummaryReport
                                                  FROM [Users] u LEFT JOIN [UserPreferences] p ON p.[UserId] = u.[Id]
                                                  WHERE u.[DeletedOn] IS NULL AND u.[UserStatusId] = @active
                                                    AND EXISTS (SELECT 1 FROM [UserVisualUnit] v WHERE v.[UserId] = u.[Id] AND v.[IncludeInEmail] <> 'N') ORDER BY u.[Id]",
                new Dictionary<string, object> { { "active", (int)UserStatus.ACTIVE } });
        }

        /// <summary>
        /// The user's reports, not deleted, to be e-mailed at the frequencies given (a quoted list such as 'D','W'); for the
        /// AUTOQA notification type, which mails every user, all the user's reports.
        /// </summary>
        public List<DTO_VUNotification> getVUsForNotification(DTO_User user, string notificationType, string includeInEmailTypes)
        {
            return Query<DTO_VUNotification>(@"SELECT v.[Id] FROM [UserVisualUnit] uv INNER JOIN [VisualUnit] v ON v.[Id] = uv.[VisualUnitId]
                                               WHERE uv.[UserId] = @userId AND v.[Deleted] = 'N' AND (@type = 'AUTOQA' OR uv.[IncludeInEmail] IN (" + includeInEmailTypes + ")) ORDER BY v.[Id]",
                new Dictionary<string, object> { { "userId", user.Id }, { "type", notificationType } });
        }
    }
}
