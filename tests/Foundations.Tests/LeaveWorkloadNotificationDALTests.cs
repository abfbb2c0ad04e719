using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Leave requests, workload requests and who the notification e-mails go to, on a fresh stand-in database.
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
        public void AWorkloadRequest_IsAdded_Commented_Updated_AndListedByStatus()
        {
            WorkloadManagerDAL.Initialize("test");
            int requester = CreateUser("requester@example.org");
            BaseDAL.Execute("INSERT INTO [WLM_Site] ([Id], [SiteName], [TzCode]) VALUES (5, 'North', 'Eastern'), (6, 'South', 'Central')");
            BaseDAL.Execute("INSERT INTO [WLM_Status] ([id], [status]) VALUES (0, 'pending'), (1, 'approved')");
            var request = new DTO_WorkloadRequest { effectiveRequesterId = requester, actualRequesterId = requester, siteId = 5, priority = 1, requestType = 1, CT_Count = 4,
                startingDateTime = DateTime.UtcNow, endingDateTime = DateTime.UtcNow.AddHours(8), ts_creationDateTime = DateTime.Now, ts_modificationDateTime = DateTime.Now };
            WorkloadManagerDAL.UpdateWlmRecord(request);
            Assert.True(request.id > 0);
            WorkloadManagerDAL.AddComment(request.id, requester, "Need two readers");

            request.requestStatus = 1;
            WorkloadManagerDAL.UpdateWlmRecord(request);
            Assert.Empty(WorkloadManagerDAL.GetWlmList(new List<int> { 5 }, 0));
            DTO_WorkloadRequest listed = Assert.Single(WorkloadManagerDAL.GetWlmList(new List<int> { 5 }, 1));
            Assert.Equal(("approved", "North", 4, "requester@example.org"), (listed.Status, listed.siteName, listed.CT_Count, listed.effectiveRequesterEmailAddress));
            Assert.Empty(WorkloadManagerDAL.GetWlmList(new List<int> { 6 }, -1));
            Assert.Equal("Need two readers", Assert.Single(WorkloadManagerDAL.GetWlmComments(request.id)).Comment);
            Assert.Equal(new[] { "North", "South" }, WorkloadManagerDAL.GetPermittedSites(new DTO_User { Id = requester }, 77, true).Select(s => s.SiteName));
            Assert.Empty(WorkloadManagerDAL.GetPermittedSites(new DTO_User { Id = requester }, 77, false));
        }

        [Fact]
        public void NotificationMail_GoesToActiveUsersWithAReportToMail_WithTheirSummaryChoice()
        {
            UserPreferencesDAL.Initialize();
            UserVisualUnitDAL.Initialize();
            int subscriber = CreateUser("subscriber@example.org"), noReports = CreateUser("none@example.org"), inactive = CreateUser("gone@example.org", UserStatus.FULLY_REGISTERED);
            foreach (int user in new[] { subscriber, noReports, inactive })
                BaseDAL.Execute("INSERT INTO [UserVisualUnit] ([UserId], [VisualUnitId], [IncludeInEmail], [LastUpdatedOn]) VALUES (@user, 1, @include, @now)",
                    new Dictionary<string, object> { { "user", user }, { "include", user == noReports ? "N" : "D" }, { "now", DateTime.Now } });
            BaseDAL.Execute("INSERT INTO [UserPreferences] ([UserId], [EmailSummaryReport]) VALUES (@user, 'Y')", new Dictionary<string, object> { { "user", subscriber } });

            DTO_EmailNotification recipient = Assert.Single(EmailNotificationDAL.getUsersForNotifications());
            Assert.Equal(("subscriber@example.org", "Y"), (recipient.EmailAddress, recipient.EmailSummaryReport));
        }
    }
}
