using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// Notifications: what users are told happened to reports, snapshots, help requests and leave requests.
    /// </summary>
    public class NotificationBL_New
    {
        public static void Initialize(string moreinfo, string defaultDatabase)
        {
            NotificationDAL_New.Initialize();
        }

        /// <summary>
        /// The value that a target holds: a business parameter's converted value, else the value given; -1 when a parameter has none.
        /// </summary>
        public static float GetInputValue(DTO_Target target)
        {
            if (target.TargetInputType != (int)TargetInputType.BusinessParameter)
                return target.TargetValue;
            string value = BusinessParameterBL.ConvertBPValue(BusinessParameterBL.GetBusinessParameterById(target.TargetValue));
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : -1;
        }

        /// <summary>
        /// E-mails the user the texts given, under the subject.
        /// </summary>
        public static void sendEmailNotification(int userId, List<string> emailBodies, string emailSubject)
        {
            DTO_User user = UserBL.GetUserById(userId);
            if (user != null)
                EmailNotificationBL.SendNotifications(emailSubject, "<title>" + emailSubject + "</title>", new System.Text.StringBuilder(string.Join("<br>", emailBodies)), user.EmailAddress, user.FullName);
        }

        /// <summary>
        /// The user's notifications, delivered now.
        /// </summary>
        public static List<DTO_DataNotification> GetNotificationsEf6(int userId)
        {
            return NotificationDAL_New.GetNotifications(userId);
        }

        public int CreateNotification(DTO_NewNotification notification)
        {
            return new NotificationDAL_New().CreateNewNotification(notification);
        }
    }
}
