using Foundations.CommonPlatform.DataLayer;
using ValtaTo.BusinessLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Rules of metadata, workspace sharing, leave requests, workload requests and help requests, through the business
    /// layer, on a fresh stand-in database.
    /// </summary>
    public class WorkflowRulesTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public WorkflowRulesTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            AppSettingDAL.Initialize();
            RoleDAL.Initialize("test");
            UserDAL.Initialize();
            UserPreferencesDAL.Initialize();
            AuditDAL.Initialize();
            NotificationDAL_New.Initialize();
        }

        public void Dispose() => database.Dispose();

        private static DTO_User CreateUser(string email, int roleId, params HLOperation[] privileges)
        {
            int id = UserDAL.CreateUser(new DTO_User { FirstName = email.Split('@')[0], LastName = "Tester", EmailAddress = email, RoleId = roleId, UserStatusId = UserStatus.ACTIVE }, "h", "s");
            DTO_User user = UserBL.GetUserById(id);
            user.Privileges.AddRange(privileges);
            return user;
        }

        [Fact]
        public void ATablesMetadata_IsCreatedWithItsFieldsAndRelation_AndASecondEntryForTheTableIsRefused()
        {
            MetaDataDAL.Initialize("test", "test");
            var metaData = new MetaDataBL();
            metaData.CreateAPIMetaDataTable(new DTO_MetaDataTable { TableName = "fact_Visit", PrimaryKeyName = "VisitId", AliasName = "fv", TableType = "Fact" }, null);
            var error = Assert.Throws<ValtaTo.Utilities.FoundationsException>(() => metaData.CreateAPIMetaDataTable(new DTO_MetaDataTable { TableName = "fact_Visit", PrimaryKeyName = "Id" }, null));
            Assert.Equal(MetaDataBL.ERR_METADATA_ALREADY_EXISTS, error.Message);

            DTO_MetaDataPaletteConfiguration palette = metaData.CreateMetadataPaletteConfiguration(new DTO_MetaDataPaletteConfiguration { CategoryName = "Visits", FieldName = "Minutes", DataType = HLDataType.Integer, Measurable = true, Available = true });
            metaData.CreateMetaDataField(new DTO_MetaDataField { FieldKey = palette.FieldKey, ColumnName = "Minutes", TableName = "fact_Visit", FactTableName = "fact_Visit", FactTableJoinKey = "VisitId", FactGroupName = "Visits" });
            MetaDataBL.InsertMetadataTableRelation("fact_Visit", "SiteId", "dim_Site");
            MetaDataBL.InsertMetadataTableRelation("fact_Visit", "OtherId", "dim_Other");

            Assert.Equal("Minutes", Assert.Single(metaData.GetMetaDataFieldsForTable("fact_Visit")).ColumnName);
            Assert.Equal("dim_Site", BaseDAL.Query<string>("SELECT [RelatedTableName] FROM [MetaDataTableRelation] WHERE [TableName] = 'fact_Visit'").Single());
        }

        [Fact]
        public void AWorkspace_SharedWithAUserAndARole_IsSeenByThemAndNotByOthers()
        {
            VisualUnitDAL.Initialize("test", "test");
            DashBoardDAL.Initialize("test");
            int role = RoleDAL.GetRoleInfo("poweruser"), otherRole = RoleDAL.GetRoleInfo("User");
            DTO_User owner = CreateUser("owner@example.org", otherRole, HLOperation.NEW_WORKSPACE_OPERATION, HLOperation.SHARE_DASHBOARD);
            DTO_User reader = CreateUser("reader@example.org", otherRole), roleMember = CreateUser("member@example.org", role), outsider = CreateUser("outsider@example.org", otherRole);

            Response_AddNewDashBoard created = DashBoardBL.AddNewDashBoard("Quality", "Quality reports", (int)PrivacyLock.NotLocked, owner);
            Assert.Empty(UserDashBoardBL.UpdateSharedUsers_Dashboard(new List<int> { reader.Id }, created.DashBoardId, owner));
            RoleDashBoardBL.AddRoleDashBoard(role, created.DashBoardId, owner);

            Assert.True(UserDashBoardBL.CheckIfWorkSpacesIsAccessible(created.DashBoardGuid, owner.Id));
            Assert.True(UserDashBoardBL.CheckIfWorkSpacesIsAccessible(created.DashBoardGuid, reader.Id));
            Assert.True(UserDashBoardBL.CheckIfWorkSpacesIsAccessible(created.DashBoardGuid, roleMember.Id));
            Assert.False(UserDashBoardBL.CheckIfWorkSpacesIsAccessible(created.DashBoardGuid, outsider.Id));
            Assert.Equal(reader.Id, BaseDAL.Query<int>("SELECT [RecipientId] FROM [Notification] WHERE [ObjectId] = @id", new Dictionary<string, object> { { "id", created.DashBoardId } }).Single());
            Assert.Contains(UserDashBoardBL.UpdateSharedUsers_Dashboard(new List<int> { reader.Id }, created.DashBoardId, reader), m => m.Message == "UNAUTHORISED ACCESS");
        }

        [Fact]
        public void ALeaveRequest_ForTheSameDates_Exists_AndAnUpdateFromAStaleReadOrToAnUnknownStatus_IsRefused()
        {
            MetaDataDAL.Initialize("test", "test");
            LeaveManagerDAL.InitializeLMSShiftsSchema();
            var request = new DTO_LeaveApplication { RequesterId = 12, UserId = 4, fk_VacationType = 1, fk_RequestStatus = (int)LMS_LeaveRequestStatus.PENDING, ModifiedByUserId = 12, ApproverUserId = -1,
                ts_StartingDateTime = new DateTime(2027, 3, 1), ts_EndingDateTime = new DateTime(2027, 3, 5), ts_ModificationDateTime = new DateTime(2027, 1, 10) };
            LeaveManagerBL.CreateLeaveRequest(request);
            Assert.True(LeaveManagerBL.CheckifLeaveExists(new DTO_LeaveApplication { RequesterId = 12, ts_StartingDateTime = new DateTime(2027, 3, 1, 9, 0, 0), ts_EndingDateTime = new DateTime(2027, 3, 5, 9, 0, 0) }));
            Assert.False(LeaveManagerBL.CheckifLeaveExists(new DTO_LeaveApplication { RequesterId = 13, ts_StartingDateTime = new DateTime(2027, 3, 1), ts_EndingDateTime = new DateTime(2027, 3, 5) }));

            DTO_LeaveApplication stored = LeaveManagerBL.GetLeaveDetails(request.Id);
            Assert.Equal(LeaveManagerBL.ERR_LEAVE_MODIFIED_BY_ANOTHER_USER,
                LeaveManagerBL.ValidateRequestBeforeUpdation(new DTO_LeaveApplication { lastReadByCurrentUser = new DateTime(2027, 1, 9), fk_RequestStatus = 1 }, stored).Message);
            Assert.StartsWith("Invalid Request Status", LeaveManagerBL.ValidateRequestBeforeUpdation(new DTO_LeaveApplication { lastReadByCurrentUser = new DateTime(2027, 1, 11), fk_RequestStatus = 9 }, stored).Message);
            // a pending request is approved by another provider only, and an approved one is not approved again as a vacation
            Func<LMS_LeaveRequestStatus, int, MessageResult> change = (status, approver) => LeaveManagerBL.ValidateRequestBeforeUpdation(
                new DTO_LeaveApplication { lastReadByCurrentUser = new DateTime(2027, 1, 11), fk_RequestStatus = (int)status, RequesterId = 12, ApproverUserId = approver }, stored);
            Assert.Equal(Status.SUCCESS, change(LMS_LeaveRequestStatus.APPROVED, 30).HelpMessage);
            Assert.Equal("Insufficient Privileges", change(LMS_LeaveRequestStatus.APPROVED, 12).Message);
            stored.fk_RequestStatus = (int)LMS_LeaveRequestStatus.APPROVED;
            Assert.Equal("Invalid Operation.", change(LMS_LeaveRequestStatus.VACATION_APPROVED, 30).Message);
        }

        [Fact]
        public void AWorkloadRequest_GoesFromPendingToDecided_WithItsCommentKept()
        {
            WorkloadManagerDAL.Initialize("test");
            DTO_User requester = CreateUser("requester@example.org", RoleDAL.GetRoleInfo("User"));
            var request = new DTO_WorkloadRequest { effectiveRequesterId = requester.Id, actualRequesterId = requester.Id, siteId = 5, priority = 1, requestType = 1, TZCode = "Eastern",
                startingDate = "2027-03-01", startingTime = "08:00", endingDate = "2027-03-01", endingTime = "16:00", requestStatus = (int)WLMStatus.pending };
            WorkloadManagerBL.UpdateWlmRecord(request, requester);
            Assert.True(request.id > 0);
            Assert.Equal(new DateTime(2027, 3, 1, 13, 0, 0), WorkloadManagerBL.GetWlmRecord(request.id).startingDateTime);

            request.requestStatus = 1;
            request.comment = "Two readers added";
            DTO_WorkloadRequest decided = WorkloadManagerBL.UpdateWlmRecord(request, requester);
            Assert.Equal((1, "Two readers added"), (decided.requestStatus, decided.comment));
            Assert.Equal("Two readers added", Assert.Single(WorkloadManagerBL.GetWlmComments(request.id)).Comment);
            Assert.Single(BaseDAL.Query<string>("SELECT [AuditMessage] FROM [Audit] WHERE [AuditMessage] LIKE '%workload request%'"));
        }

        [Fact]
        public void AHelpRequestsWatchers_AreNotifiedOfItsChanges_ButNotTheUserWhoMadeThem()
        {
            HelpRequestDAL.Initialize();
            DTO_User creator = CreateUser("creator@example.org", RoleDAL.GetRoleInfo("User")), helper = CreateUser("helper@example.org", RoleDAL.GetRoleInfo("User"));
            HelpRequestBL.AddHelpRequest(new DTO_HelpRequest { Subject = "Export fails", Description = "The PDF export fails", CreatorId = creator.Id, priority = RequestPriority.Undefined }, creator);
            DTO_HelpRequest request = HelpRequestDAL.GetSingularHelpRequest(1, creator);

            request.assignedTo = helper.Id;
            request.Subject = "PDF export fails";
            HelpRequestBL.UpdateHelpRequest(request, helper);

            Assert.Equal(new[] { creator.Id, helper.Id }, HelpRequestDAL.getWatchingUsers(1).OrderBy(id => id));
            Assert.Equal(creator.Id, BaseDAL.Query<int>("SELECT [RecipientId] FROM [Notification] WHERE [ObjectType] = @help", new Dictionary<string, object> { { "help", (int)NotificationObjectType.Help_Request } }).Single());
        }
    }
}
