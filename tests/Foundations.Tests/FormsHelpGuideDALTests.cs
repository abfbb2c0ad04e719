using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using Xunit;
using static ValtaTo.Utilities.Helper;

namespace Foundations.Tests
{
    /// <summary>
    /// Help requests with their notes, the guide with its chapters, locks and versions, and a form row's
    /// read-only flag and workflow status, on a fresh stand-in database.
    /// </summary>
    public class FormsHelpGuideDALTests : IDisposable
    {
        private readonly TestDatabase database = new TestDatabase();

        public FormsHelpGuideDALTests()
        {
            SchemaInitDAL.Initialize_MetaDataAndSupportingTablesSchema();
            UserDAL.Initialize();
        }

        public void Dispose() => database.Dispose();

        [Fact]
        public void AHelpRequest_IsAddedAndUpdated_AndGainsAndLosesANote()
        {
            HelpRequestDAL.Initialize();
            var user = new DTO_User { Id = 7 };
            int id = HelpRequestDAL.AddHelpRequest(new DTO_HelpRequest { Subject = "Cannot export", Description = "The export fails", CreatorId = 7, CurrTime = DateTime.Now,
                helpRequestGuid = Guid.NewGuid().ToString(), attachmentGuids = new[] { "a1" }, attachmentNotes = new[] { "screenshot" } }, user);
            Assert.Equal("attachment", HelpCommentDAL.CheckNoteType("a1"));

            DTO_HelpRequest request = HelpRequestDAL.GetSingularHelpRequest(id, user);
            request.Subject = "Cannot export to PDF";
            request.estimatedCompletion = new DateTime(2027, 1, 5);
            Assert.True(HelpRequestDAL.UpdateHelpRequest(request, user));
            HelpRequestDAL.LogTransaction(new DTO_HelpRequestTransactionLogItem(id, 7, "edited a help request", null, "Subject", "Cannot export", request.Subject));
            Assert.Equal((request.Subject, (DateTime?)new DateTime(2027, 1, 5)), (HelpRequestDAL.GetSingularHelpRequest(id, user).Subject, HelpRequestDAL.GetSingularHelpRequest(id, user).estimatedCompletion));

            DTO_HelpComment note = HelpCommentDAL.CreateNewHelpRequestComment(new DTO_HelpComment { HelpRequestId = id, UserId = 7, Note = "Tried again" }, user);
            Assert.Equal(3, HelpCommentDAL.GetHelpRequestNotes(id, user).Count);
            Assert.Equal(1, HelpCommentDAL.DeleteHelpRequestNote(id, note.NoteGuid, user));
            // the description is the request's first note, its attachment the next
            Assert.Equal(new[] { "The export fails", "screenshot" }, HelpCommentDAL.GetHelpRequestNotes(id, user).OrderBy(n => n.CreatedOn).Select(n => n.Note));
        }

        [Fact]
        public void AGuideChapter_IsLockedByOneUserAtATime_ItsExpiredLockCleanedUp_AndItsDraftPublishedAsANewVersion()
        {
            FoundationsGuideDAL.Initialize("test");
            int guide = FoundationsGuideDAL.InsertContentGuide("Guide", DateTime.Now, DateTime.Now, FoundationsGuideDAL.InsertTranslation(new DTO_Localized { language = "en", translation = "Guide" }));
            int section = FoundationsGuideDAL.InsertContentGuideSection("Reports", guide, DateTime.Now, DateTime.Now, default, "", "", default, 1);
            int chapter = FoundationsGuideDAL.InsertContentGuideChapter("Drilldown", FoundationsGuideDAL.InsertTranslation(new DTO_Localized { language = "de", translation = "Aufgliederung" }), DateTime.Now, DateTime.Now);
            FoundationsGuideDAL.InsertSectionChapterLookup(section, chapter);
            int title = FoundationsGuideDAL.InsertEAVMaster(-1, 1, "complex", 10, "title", guide);
            int image = FoundationsGuideDAL.InsertEAVMaster(-1, 0, "simple", 10, "img_url", guide);
            FoundationsGuideDAL.InsertChapterEAVData(chapter, title, 1, "Drilldown");
            FoundationsGuideDAL.InsertChapterEAVData(chapter, image, -1, "drill.png");
            Assert.Equal((section, chapter), (FoundationsGuideDAL.IsSectionExist("Reports"), FoundationsGuideDAL.IsChapterExist(section, "Drilldown")));
            Assert.Equal(image, FoundationsGuideDAL.GetEAVMasterIds(guide).ImgUrlId);
            Assert.Equal(("Aufgliederung", "Drilldown"), (FoundationsGuideDAL.GetChaptersForContentGuideAndSection(section, "de").Single().Name, FoundationsGuideDAL.GetChaptersForContentGuideAndSection(section, "en").Single().Name));
            // the title's stored text is English: in German it comes from the index
            Assert.Equal(new[] { null, "drill.png" }, FoundationsGuideDAL.GetPublishedEAVData(chapter, "de", 1).Select(d => d.Value));
            Assert.Equal(new[] { "Drilldown", "drill.png" }, FoundationsGuideDAL.GetDraftEAVData(chapter, "en").Select(d => d.Value));

            Assert.True(FoundationsGuideDAL.AcquireChapterLock(chapter, "ada"));
            Assert.False(FoundationsGuideDAL.AcquireChapterLock(chapter, "bob"));
            Assert.Equal("ada", FoundationsGuideDAL.GetChapterLock(chapter).LockedBy);
            BaseDAL.Execute("UPDATE [ContentGuideChapter] SET [LastActivityAt] = @old", new Dictionary<string, object> { { "old", DateTime.UtcNow.AddMinutes(-6) } });
            Assert.Equal(1, FoundationsGuideDAL.CleanupExpiredChapterLocks());
            Assert.Null(FoundationsGuideDAL.GetChapterLock(chapter).LockedBy);

            Assert.True(FoundationsGuideDAL.UpdateDraftImageURL(chapter, @"app\draft\drill2.png"));
            Assert.Equal("drill.png", FoundationsGuideDAL.GetPublishedEAVData(chapter, "en", 1).Single(d => d.EAVId == image).Value);
            Assert.Equal(@"app\draft\drill2.png", FoundationsGuideDAL.GetDraftEAVData(chapter, "en").Single(d => d.EAVId == image).Value);

            List<DTO_FoundationsGuideEAVData> drafts = FoundationsGuideDAL.GetDocumentsToPublish();
            drafts.Single().Value = "drill2.png";
            FoundationsGuideDAL.UpdateAllDocumentVersions(drafts, 2);
            FoundationsGuideDAL.UpdateGuideVersion(2);
            Assert.Equal((2, 2), (FoundationsGuideDAL.GetGuideVersion(), FoundationsGuideDAL.GetHighestVersion()));
            Assert.Equal("drill2.png", FoundationsGuideDAL.GetPublishedEAVData(chapter, "en", 2).Single(d => d.EAVId == image).Value);
            Assert.Equal("drill.png", FoundationsGuideDAL.GetPublishedEAVData(chapter, "en", 1).Single(d => d.EAVId == image).Value);
            Assert.Empty(FoundationsGuideDAL.GetDocumentsToPublish());
        }

        [Fact]
        public void AFormRow_IsMarkedReadOnly_AndItsWorkflowStatusWrittenAndReadBack()
        {
            FormsGen2DAL.Initialize();
            BaseDAL.Execute("CREATE TABLE [Referrals] ([ReferralId] INT PRIMARY KEY, [StatusId] NVARCHAR(32) NULL, [IsReadOnly] BIT NOT NULL DEFAULT (0))");
            BaseDAL.Execute(@"CREATE TABLE [ReferralWorkflow] ([Id] INT IDENTITY(1,1) PRIMARY KEY, [ReferralId] INT NOT NULL, [Status] NVARCHAR(32), [StatusValue] NVARCHAR(64),
                                  [Comment] NVARCHAR(MAX), [CommentHighlight] NVARCHAR(32), [UpdatedById] INT, [UpdatedOn] DATETIME)");
            BaseDAL.Execute("INSERT INTO [Referrals] ([ReferralId]) VALUES (42)");
            var form = new DTO_FormsEngineForm { FormName = "Referral", TableName = "Referrals", StatusTable_fk = "StatusId", WorkFlowTable = "ReferralWorkflow" };
            var formData = new DTO_FormsEngineFormStatus { dataObjectId = "42", isReadOnly = true, formStatus = "2", formStatusVal = "Reviewed", formComment = "Checked, it''s fine",
                commentHighLight = "none", formUser = new DTO_User { Id = 3 } };

            Assert.Equal(1, FormsGen2DAL.ToggleReadOnly(formData, form, "ReferralId"));
            Assert.True(FormsGen2DAL.isReadOnly(formData, "Referrals", "ReferralId"));
            Assert.Equal(1, FormsGen2DAL.updateWorkflowStatus(formData, form, "ReferralId", "ReferralId"));

            DTO_FormsEngineResponse_Status status = FormsGen2DAL.getReportStatus(formData, form, "ReferralId");
            Assert.Equal((2, "Reviewed", true), (status.StatusId, status.ReportStatus, status.IsReadOnly));
            Assert.Equal("Checked, it's fine", BaseDAL.Query<string>("SELECT [Comment] FROM [ReferralWorkflow]").Single());
        }
    }
}
