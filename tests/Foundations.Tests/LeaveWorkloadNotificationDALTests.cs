using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Leave requests, and who the notification e-mails go to with which reports, on a fresh stand-in database.
    /// </summary>
    public class LeaveWorkloadNotificationDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public LeaveWorkloadNotificationDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            UserDAL.Initialize();
        }

        public void Dispose() => database.Dispose();

        private static int CreateUser(string email, UserStatus status = UserStatus.ACTIVE) =>
            UserDAL.CreateUser(new DTO_User { FirstName = "Ada", LastName = email, EmailAddress = email, UserStatusId = status }, "hash", "salt");

        [Fact]
        public void ALeaveRequest_IsCreated_FoundForItsDates_AndUpdatedWithANewStatusAndComment()
        {
            AppSettingDAL.Initialize();
            UserPreferencesDAL.Initialize();
            MetaDataDAL.Initialize("test", "test");
            LeaveManagerDAL.InitializeLMSShiftsSchema();
            var request = new DTO_LeaveApplication { RequesterId = 12, UserId = 4, fk_VacationType = 1, fk_RequestStatus = 1, ModifiedByUserId = 12, ApproverUserId = -1,
                ts_StartingDateTime = new DateTime(2027, 3, 1, 8, 0, 0), ts_EndingDateTime = new DateTime(2027, 3, 5, 17, 0, 0),
                Comments = new List<DTO_LeaveComments> { new DTO_LeaveComments { PostedById = 12, UserId = 4, Comment = "Family trip" } } };
            int id = LeaveManagerDAL.CreateLeaveRequest(request).Id;
            Assert.True(id > 0);

            var sameDates = new DTO_LeaveApplication { RequesterId = 12, ts_StartingDateTime = new DateTime(2027, 3, 1, 9, 0, 0), ts_EndingDateTime = new DateTime(2027, 3, 5, 9, 0, 0) };
            Assert.True(LeaveManagerDAL.CheckifLeaveExists(sameDates));
            sameDates.ts_EndingDateTime = new DateTime(2027, 3, 6);
            Assert.False(LeaveManagerDAL.CheckifLeaveExists(sameDates));

            request.fk_RequestStatus = 3;
            request.ApproverUserId = 20;
            request.Comments = new List<DTO_LeaveComments> { new DTO_LeaveComments { PostedById = 20, UserId = 9, Comment = "Approved" } };
            Assert.Equal(1, LeaveManagerDAL.UpdateLeaveRequest(request));

            DTO_LeaveApplication read = LeaveManagerDAL.GetLeaveDetails(id);
            Assert.Equal((3, 20), (read.fk_RequestStatus, read.ApproverUserId));
            Assert.Equal(new[] { "Family trip", "Approved" }, read.Comments.Select(c => c.Comment));
            Assert.Equal(0, LeaveManagerDAL.UpdateLeaveRequest(new DTO_LeaveApplication { Id = id + 100 }));
        }

        [Fact]
        public void NotificationMail_GoesToActiveUsersWithAReportToMail_WithTheReportsOfItsFrequencies_OrAllForAutoQA()
        {
            UserPreferencesDAL.Initialize();
            UserVisualUnitDAL.Initialize();
            VisualUnitDAL.Initialize("test", "test");
            int daily = VisualUnitDAL.Create(new DTO_VisualUnit { Name = "Daily", UserId = 1, UpdatedByUserId = 1 }, null);
            int unmailed = VisualUnitDAL.Create(new DTO_VisualUnit { Name = "Unmailed", UserId = 1, UpdatedByUserId = 1 }, null);
            int subscriber = CreateUser("subscriber@example.org"), noReports = CreateUser("none@example.org"), inactive = CreateUser("gone@example.org", UserStatus.FULLY_REGISTERED);
            foreach ((int user, int visualUnit, string include) in new[] { (subscriber, daily, "D"), (subscriber, unmailed, "N"), (noReports, daily, "N"), (inactive, daily, "D") })
                BaseDAL.Execute("INSERT INTO [UserVisualUnit] ([UserId], [VisualUnitId], [IncludeInEmail], [LastUpdatedOn]) VALUES (@user, @vu, @include, @now)",
                    new Dictionary<string, object> { { "user", user }, { "vu", visualUnit }, { "include", include }, { "now", DateTime.Now } });
            BaseDAL.Execute("INSERT INTO [UserPreferences] ([UserId], [EmailSummaryReport]) VALUES (@user, 'Y')", new Dictionary<string, object> { { "user", subscriber } });

            DTO_EmailNotification recipient = Assert.Single(EmailNotificationDAL.getUsersForNotifications());
            Assert.Equal(("subscriber@example.org", "Y"), (recipient.EmailAddress, recipient.EmailSummaryReport));
            DTO_User reader = new DTO_User { Id = subscriber };
            Assert.Equal(new[] { daily }, new EmailNotificationDAL().getVUsForNotification(reader, "EVERYTHING", "'D','W'").Select(vu => vu.Id));
            Assert.Equal(new[] { daily, unmailed }, new EmailNotificationDAL().getVUsForNotification(reader, "AUTOQA", "'D'").Select(vu => vu.Id));
        }
    }
}
