using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Workspaces and their visual units, app dimension rows, stat cases and form locks, on a fresh stand-in database.
    /// </summary>
    public class WorkspaceDimensionCaseDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public WorkspaceDimensionCaseDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            RoleDAL.Initialize("test");
            UserDAL.Initialize();
            VisualUnitDAL.Initialize("test", "test");
            VisualUnitDetailDAL.Initialize();
            UserVisualUnitDAL.Initialize();
            DashBoardDAL.Initialize("test");
        }

        public void Dispose() => database.Dispose();

        private static int CreateUser(string email) =>
            UserDAL.CreateUser(new DTO_User { FirstName = "Ada", LastName = email, EmailAddress = email, RoleId = RoleDAL.GetRoleInfo("User"), UserStatusId = UserStatus.ACTIVE }, "hash", "salt");

        private static int CreateVisualUnit(string name) =>
            VisualUnitDAL.Create(new DTO_VisualUnit { Name = name, PrivacyLock = PrivacyLock.Open, UserId = 1, UpdatedByUserId = 1, Preview = "N" }, null);

        [Fact]
        public void AWorkspace_IsFoundByNameAndGuid_AndGetsItsVisualUnitsInOrder()
        {
            int owner = CreateUser("owner@example.org");
            var dashBoard = new DTO_DashBoard { Name = "Daily", Description = "Daily reports", CreatedByUserId = owner, LastUpdatedByUserId = owner, CreatedOn = DateTime.Now, LastUpdatedOn = DateTime.Now };
            int dashBoardId = DashBoardDAL.CreateNewDashBoard(dashBoard);
            Assert.True(DashBoardDAL.DashBoardNameExists(-1, "Daily"));
            Assert.False(DashBoardDAL.DashBoardNameExists(dashBoardId, "Daily"));
            Assert.Equal(dashBoardId, DashBoardDAL.GetDashBoardByGuid(dashBoard.DashBoardGuid).DashBoardId);

            int visits = CreateVisualUnit("Visits"), waits = CreateVisualUnit("Waits"), costs = CreateVisualUnit("Costs");
            foreach (int visualUnit in new[] { visits, waits, costs })
                DashBoardDAL.AddVisualUnitToDashBoard(dashBoardId, visualUnit, 5);
            Assert.True(DashBoardDAL.ReorderDashBoardVUs(dashBoardId, new List<int> { costs, visits, waits }));
            DashBoardDAL.RemoveVisualUnitFromDashBoard(dashBoardId, visits);
            Assert.Equal(new[] { costs, waits }, DashBoardDAL.GetDashBoardVisualUnits(dashBoardId).Select(v => v.VisualUnitId));
        }

        [Fact]
        public void ADimensionRow_IsAdded_ThenEdited_WithItsOldValueReadFirst_AndFiltersShowingTheNewValue()
        {
            DimensionDAL.Initialize("test");
            BaseDAL.Execute("CREATE TABLE [Regions] ([Id] INT IDENTITY(1,1) PRIMARY KEY, [Name] NVARCHAR(64) NOT NULL, [Available] BIT NOT NULL)");
            string guid = Guid.NewGuid().ToString();
            AppDimensionDAL.CreateAppDimension(new DTO_AppDimension
            {
                Guid = guid, Name = "Regions", TableName = "Regions", Available = true, AppDimensionFields = new List<DTO_AppDimensionField>
                {
                    new DTO_AppDimensionField { FieldName = "Id", FieldType = AppDimensionFieldType.primaryKey, PrimaryKey = "Y", ViewableInUI = "N", Editable = "N" },
                    new DTO_AppDimensionField { FieldName = "Name", FieldOrder = 1, FieldType = AppDimensionFieldType.characteristic, UpdateFilters = "Y" },
                    new DTO_AppDimensionField { FieldName = "Available", FieldOrder = 2, FieldType = AppDimensionFieldType.checkBox }
                }
            });
            var dal = new AppDimensionDAL();
            Assert.Equal(new[] { "Id", "Name", "Available" }, dal.GetAppDimensionFields(Guid.Parse(guid)).Select(f => f.FieldName));

            var added = new List<DDTO_AppDimensionField>
            {
                new DDTO_AppDimensionField { Name = "Name", Value = "North", DataType = System.Data.DbType.String },
                new DDTO_AppDimensionField { Name = "Available", Value = "true", DataType = System.Data.DbType.Boolean }
            };
            Assert.Equal(1, dal.AddAppDimensionRow("Regions", added, "Id", new DTO_User()));
            Assert.True(dal.IsAppDimensionFieldValueExists("Regions", "Name", "North", "Id", -999999));
            Assert.False(dal.IsAppDimensionFieldValueExists("Regions", "Name", "North", "Id", 1));

            // filters on Regions.Name (field 7) show the new name as a whole value; a filter on another field keeps its text
            BaseDAL.Execute("INSERT INTO [MetaDataField] ([FieldKey], [TableName], [ColumnName]) VALUES (7, 'Regions', 'Name')");
            int byRegion = CreateVisualUnit("By region");
            new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 7, AxisType = "F", FilterValue = "1", FilterDisplayText = "North" }, byRegion);
            new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 7, AxisType = "F", FilterValue = "1", FilterDisplayText = "Include any of [North; Northwest]" }, byRegion);
            new VisualUnitDetailDAL().Create(new DTO_VisualUnitDetail { MetaDataId = 8, AxisType = "F", FilterValue = "1", FilterDisplayText = "North" }, byRegion);
            var edited = new DDTO_AppDimensionField { Name = "Name", Value = "Northeast", DataType = System.Data.DbType.String, UpdateFilters = true };
            edited.OldValue = dal.GetAppDimOldValue("Regions", "Name", 1, "Id");
            Assert.Equal("North", edited.OldValue);
            Assert.Equal(1, dal.EditAppDimensionRow("Regions", 1, new List<DDTO_AppDimensionField> { edited }, "Id", new DTO_User()));
            dal.UpdateVUDetail_Filter_DimensionUpdate("Regions", 1, edited, "Id");

            Assert.Equal("Northeast", dal.GetAppDimOldValue("Regions", "Name", 1, "Id"));
            Assert.Equal(new[] { "Northeast", "Include any of [Northeast; Northwest]", "North" }, BaseDAL.Query<string>("SELECT [FilterDisplayText] FROM [VisualUnitDetail] ORDER BY [Id]"));
            Assert.Equal(1, dal.GetAppDimensionRows(dal.GetAppDimensionByGuid(Guid.Parse(guid)), "Id", 1, 10).Item2);
        }

        [Fact]
        public void AStatCase_IsSaved_GetsANote_AndIsLinkedToItsParent()
        {
            AP_StatCaseManagerDAL.Initialize();
            AP_StatCaseManagerDAL.SaveCase("parent", "ACC1", 1, 3, -1, "[1,2]", "[]", 5);
            AP_StatCaseManagerDAL.SaveCase("child", "ACC2", 1, 4, -1, null, "[]", 5);
            Assert.Equal(AP_StatCaseManagerDAL.SaveCase("child", "ACC2", 2, 4, -1, null, "[]", 5), AP_StatCaseManagerDAL.SaveCase("child", "ACC2", 2, 4, -1, null, "[]", 5));

            int noteId = AP_StatCaseManagerDAL.AddCaseNote(new DTO_NTSPCaseNote { CaseId = "child", Note = "Called back", NoteType = "ProviderNote", PostedByUserId = 5, ts_CreationDateTime = DateTime.Now });
            Assert.Equal(noteId, Assert.Single(AP_StatCaseManagerDAL.GetCaseNotes("child", new List<string> { "ProviderNote" })).Id);
            Assert.Empty(AP_StatCaseManagerDAL.GetCaseNotes("child", new List<string> { "Comment" }));

            Assert.Equal(1, AP_StatCaseManagerDAL.SetParentCase("child", "parent", 5));
            Assert.Equal(new[] { "parent", "child" }, AP_StatCaseManagerDAL.GetCaseFamily("parent").Select(c => c.CaseId));
            Assert.Equal("ACC2", Assert.Single(AP_StatCaseManagerDAL.GetStatCases(new DTO_AP_StatCase { state = 2 })).accessionnumber);

            AP_StatCaseManagerDAL.MergeCases("child", "parent", 5);
            Assert.Single(AP_StatCaseManagerDAL.GetCaseNotes("parent", new List<string> { "ProviderNote" }));
            Assert.Equal(new[] { "parent" }, AP_StatCaseManagerDAL.GetCaseFamily("parent").Select(c => c.CaseId));
        }

        [Fact]
        public void AFormLock_IsAcquiredOncePerRow_ReadRenewedAndReleased_AndExpiredLocksAreCleanedUp()
        {
            LocksDAL.Initialize();
            var lockObject = new DTO_Locks { Fk_TableName = "Referrals", Fk_ObjectLocatorId = "42", LockedById = 3, LockedAt = DateTime.Now, ExpirationTime = DateTime.Now.AddMinutes(3), LockGuid = Guid.NewGuid().ToString() };
            LocksDAL.AcquireNewLock(lockObject, null);
            Assert.ThrowsAny<Exception>(() => LocksDAL.AcquireNewLock(new DTO_Locks { Fk_TableName = "Referrals", Fk_ObjectLocatorId = "42", LockedById = 4, LockGuid = "other" }, null));

            Assert.Equal(3, LocksDAL.GetLockDetails(new Dictionary<string, object> { { "tableName", "Referrals" }, { "rowId", "42" } }).LockedById);
            Assert.Null(LocksDAL.GetLockDetails(new Dictionary<string, object> { { "formLockGuid", lockObject.LockGuid }, { "userId", 4 } }));

            lockObject.ExpirationTime = DateTime.Now.AddMinutes(10);
            Assert.Equal(1, LocksDAL.UpdateLockDetails(lockObject));
            Assert.Equal(0, LocksDAL.DeleteExpiredLocks(3));
            Assert.Equal(1, LocksDAL.DeleteLocksByformLockGuid(lockObject.LockGuid));

            LocksDAL.AcquireNewLock(new DTO_Locks { Fk_TableName = "Referrals", Fk_ObjectLocatorId = "43", LockedById = 3, LockedAt = DateTime.Now.AddMinutes(-5), ExpirationTime = DateTime.Now.AddMinutes(-2), LockGuid = "stale" }, null);
            Assert.Equal(1, LocksDAL.DeleteExpiredLocks(3));
            Assert.Null(LocksDAL.GetLockDetails(new Dictionary<string, object> { { "formLockGuid", "stale" } }));
        }
    }
}
