using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The content guide (ContentGuide), its sections (ContentGuideSection), chapters (ContentGuideChapter, with the lock of the
    /// user editing one) and which section holds which chapter (ContentGuideSectionChapterLookup); labels (Translations); and each
    /// chapter's line items as entity-attribute-value data: the attributes (EAVMaster: title, image, note) and their values by
    /// version (EAVData). Version 10000 is the draft; publishing gives drafts the new version.
    /// </summary>
    public class FoundationsGuideDAL : BaseDAL
    {
        public const int DraftVersion = 10000;
        private const int LockExpirationMinutes = 5;

        /// <summary>
        /// The line items' attributes, by their ids as the guide creates them.
        /// </summary>
        public enum EAV
        {
            title = 1,
            img_url,
            note
        }

        public class EAVMasterIds
        {
            public int TitleId { get; set; }
            public int ImgUrlId { get; set; }
            public int NoteId { get; set; }
        }

        public static void Initialize(string defaultDatabase)
        {
            SchemaInitHelper.check_create_table("ContentGuide", @"CREATE TABLE [ContentGuide] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(256) NOT NULL,
                [fk_label] INT NOT NULL DEFAULT (-1),
                [Version] INT NOT NULL DEFAULT (1),
                [created_on] DATETIME NOT NULL,
                [modified_on] DATETIME NULL,
                [deleted_on] DATETIME NULL)");
            SchemaInitHelper.check_create_table("ContentGuideSection", @"CREATE TABLE [ContentGuideSection] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(256) NOT NULL,
                [fk_contentGuide] INT NOT NULL,
                [fk_label] INT NOT NULL DEFAULT (0),
                [profilepic] NVARCHAR(512) NULL,
                [color] NVARCHAR(64) NULL,
                [DisplayOrder] INT NOT NULL DEFAULT (0),
                [created_on] DATETIME NOT NULL,
                [modified_on] DATETIME NULL,
                [deleted_on] DATETIME NULL)");
            SchemaInitHelper.check_create_table("ContentGuideChapter", @"CREATE TABLE [ContentGuideChapter] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [Name] NVARCHAR(512) NOT NULL,
                [fk_label] INT NOT NULL DEFAULT (-1),
                [LockedBy] NVARCHAR(128) NULL,
                [LockedAt] DATETIME NULL,
                [LastActivityAt] DATETIME NULL,
                [created_on] DATETIME NOT NULL,
                [modified_on] DATETIME NULL)");
            SchemaInitHelper.check_create_table("ContentGuideSectionChapterLookup", @"CREATE TABLE [ContentGuideSectionChapterLookup] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [fk_section] INT NOT NULL,
                [fk_chapter] INT NOT NULL)");
            SchemaInitHelper.check_create_table("Translations", @"CREATE TABLE [Translations] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [language] NVARCHAR(16) NOT NULL,
                [translation] NVARCHAR(MAX) NULL)");
            SchemaInitHelper.check_create_table("EAVMaster", @"CREATE TABLE [EAVMaster] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [fk_parent] INT NOT NULL DEFAULT (-1),
                [Translatable] BIT NOT NULL,
                [Type] NVARCHAR(16) NOT NULL,
                [DisplayOrder] INT NOT NULL DEFAULT (0),
                [Name] NVARCHAR(128) NOT NULL,
                [fk_contentGuide] INT NOT NULL)");
            SchemaInitHelper.check_create_table("EAVData", @"CREATE TABLE [EAVData] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [EntityId] INT NOT NULL,
                [EAVId] INT NOT NULL,
                [Translation_key] INT NULL,
                [Value] NVARCHAR(MAX) NULL,
                [Version] INT NOT NULL DEFAULT (1),
                [modified_on] DATETIME NOT NULL)");
            ContentGuideAuditDAL.Initialize();
        }

        private static Dictionary<string, object> Params(params object[] namesAndValues)
        {
            var parameters = new Dictionary<string, object>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                parameters[(string)namesAndValues[i]] = namesAndValues[i + 1];
            return parameters;
        }

        public static int InsertTranslation(DTO_Localized localized)
        {
            return ExecuteAndReturnIdentity("INSERT INTO [Translations] ([language], [translation]) VALUES (@language, @translation)",
                Params("language", localized.language, "translation", localized.translation));
        }

        /// <summary>
        /// The labels of the guide, its sections and its chapters, in the language.
        /// </summary>
        public static List<DTO_Localized> GetTranslationsForGuide(int guideId, string language)
        {
            return Query<DTO_Localized>(@"SELECT t.[Id], t.[language], t.[translation] FROM [Translations] t WHERE t.[language] = @language AND t.[Id] IN (
                                              SELECT [fk_label] FROM [ContentGuide] WHERE [Id] = @guideId
                                              UNION SELECT [fk_label] FROM [ContentGuideSection] WHERE [fk_contentGuide] = @guideId
                                              UNION SELECT c.[fk_label] FROM [ContentGuideChapter] c INNER JOIN [ContentGuideSectionChapterLookup] l ON l.[fk_chapter] = c.[Id]
                                                    INNER JOIN [ContentGuideSection] s ON s.[Id] = l.[fk_section] WHERE s.[fk_contentGuide] = @guideId) ORDER BY t.[Id]",
                Params("language", language, "guideId", guideId));
        }

        public static int InsertContentGuide(string name, DateTime createdOn, DateTime modifiedOn, int labelId)
        {
            return ExecuteAndReturnIdentity("INSERT INTO [ContentGuide] ([Name], [fk_label], [created_on], [modified_on]) VALUES (@name, @labelId, @createdOn, @modifiedOn)",
                Params("name", name, "labelId", labelId, "createdOn", createdOn, "modifiedOn", modifiedOn));
        }

        /// <summary>
        /// The guide of the name that is not deleted; null when there is none.
        /// </summary>
        public static DTO_FoundationsContentGuide GetContentGuideByName(string name)
        {
            return Query<DTO_FoundationsContentGuide>("SELECT [Id], [Name] FROM [ContentGuide] WHERE [Name] = @name AND [deleted_on] IS NULL ORDER BY [Id] DESC", Params("name", name)).FirstOrDefault();
        }

        public static DTO_FoundationsContentGuide GetContentGuide(int id)
        {
            DTO_FoundationsContentGuide guide = Query<DTO_FoundationsContentGuide>("SELECT [Id], [Name] FROM [ContentGuide] WHERE [Id] = @id AND [deleted_on] IS NULL", Params("id", id)).FirstOrDefault();
            if (guide != null)
                guide.Sections = GetFoundationsGuideSections(id);
            return guide;
        }

        public static int DeleteContentGuide(int id)
        {
            return Execute("UPDATE [ContentGuide] SET [deleted_on] = @now WHERE [Id] = @id", Params("now", DateTime.Now, "id", id));
        }

        public static int InsertContentGuideSection(string name, int guideId, DateTime createdOn, DateTime modifiedOn, int labelId, string profilePic, string color, DateTime? deletedOn, int displayOrder)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [ContentGuideSection] ([Name], [fk_contentGuide], [fk_label], [profilepic], [color], [DisplayOrder], [created_on], [modified_on], [deleted_on])
                                              VALUES (@name, @guideId, @labelId, @profilePic, @color, @displayOrder, @createdOn, @modifiedOn, @deletedOn)",
                Params("name", name, "guideId", guideId, "labelId", labelId, "profilePic", profilePic, "color", color, "displayOrder", displayOrder,
                    "createdOn", createdOn, "modifiedOn", modifiedOn, "deletedOn", deletedOn));
        }

        public static List<DTO_FoundationsContentGuideSection> GetFoundationsGuideSections(int guideId)
        {
            return Query<DTO_FoundationsContentGuideSection>(@"SELECT [Id], [Name], [profilepic] AS ProfilePic, [color], [DisplayOrder] FROM [ContentGuideSection]
                                                               WHERE [fk_contentGuide] = @guideId AND [deleted_on] IS NULL ORDER BY [DisplayOrder], [Id]", Params("guideId", guideId));
        }

        /// <summary>
        /// The id of the section of the name that is not deleted; 0 when there is none.
        /// </summary>
        public static int IsSectionExist(string name)
        {
            return Query<int?>("SELECT [Id] FROM [ContentGuideSection] WHERE [Name] = @name AND [deleted_on] IS NULL ORDER BY [Id] DESC", Params("name", name)).FirstOrDefault() ?? 0;
        }

        public static int GetDisplayOrderMaxForContentSection()
        {
            return Query<int?>("SELECT MAX([DisplayOrder]) FROM [ContentGuideSection] WHERE [deleted_on] IS NULL").FirstOrDefault() ?? 0;
        }

        public static int InsertContentGuideChapter(string name, int labelId, DateTime createdOn, DateTime modifiedOn)
        {
            return ExecuteAndReturnIdentity("INSERT INTO [ContentGuideChapter] ([Name], [fk_label], [created_on], [modified_on]) VALUES (@name, @labelId, @createdOn, @modifiedOn)",
                Params("name", name, "labelId", labelId, "createdOn", createdOn, "modifiedOn", modifiedOn));
        }

        public static int InsertSectionChapterLookup(int sectionId, int chapterId)
        {
            return Execute("INSERT INTO [ContentGuideSectionChapterLookup] ([fk_section], [fk_chapter]) VALUES (@sectionId, @chapterId)", Params("sectionId", sectionId, "chapterId", chapterId));
        }

        /// <summary>
        /// The id of the section's chapter of the name; 0 when there is none.
        /// </summary>
        public static int IsChapterExist(int sectionId, string name)
        {
            return Query<int?>(@"SELECT c.[Id] FROM [ContentGuideChapter] c INNER JOIN [ContentGuideSectionChapterLookup] l ON l.[fk_chapter] = c.[Id]
                                 WHERE l.[fk_section] = @sectionId AND c.[Name] = @name", Params("sectionId", sectionId, "name", name)).FirstOrDefault() ?? 0;
        }

        /// <summary>
        /// The section's chapters, each named by its label in the language where it has one.
        /// </summary>
        public static List<DTO_FoundationsContentGuideChapter> GetChaptersForContentGuideAndSection(int sectionId, string language)
        {
            return Query<DTO_FoundationsContentGuideChapter>(@"SELECT c.[Id], COALESCE(t.[translation], c.[Name]) AS Name FROM [ContentGuideChapter] c
                                                              INNER JOIN [ContentGuideSectionChapterLookup] l ON l.[fk_chapter] = c.[Id]
                                                              LEFT JOIN [Translations] t ON t.[Id] = c.[fk_label] AND t.[language] = @language
                                                              WHERE l.[fk_section] = @sectionId ORDER BY l.[Id]", Params("sectionId", sectionId, "language", language));
        }

        public static List<DTO_FoundationsContentGuideChapter> GetChaptersforFoundationsGuide(int guideId)
        {
            return Query<DTO_FoundationsContentGuideChapter>(@"SELECT c.[Id], c.[Name] FROM [ContentGuideChapter] c INNER JOIN [ContentGuideSectionChapterLookup] l ON l.[fk_chapter] = c.[Id]
                                                              INNER JOIN [ContentGuideSection] s ON s.[Id] = l.[fk_section] WHERE s.[fk_contentGuide] = @guideId AND s.[deleted_on] IS NULL
                                                              ORDER BY s.[DisplayOrder], l.[Id]", Params("guideId", guideId));
        }

        public static int InsertEAVMaster(int parentId, int translatable, string type, int displayOrder, string name, int guideId)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [EAVMaster] ([fk_parent], [Translatable], [Type], [DisplayOrder], [Name], [fk_contentGuide])
                                              VALUES (@parentId, @translatable, @type, @displayOrder, @name, @guideId)",
                Params("parentId", parentId, "translatable", translatable == 1, "type", type, "displayOrder", displayOrder, "name", name, "guideId", guideId));
        }

        /// <summary>
        /// The ids of the guide's title, image and note attributes.
        /// </summary>
        public static EAVMasterIds GetEAVMasterIds(int guideId)
        {
            Dictionary<string, int> ids = Query("SELECT [Name], [Id] FROM [EAVMaster] WHERE [fk_contentGuide] = @guideId", Params("guideId", guideId)).Tables[0].Rows
                .Cast<System.Data.DataRow>().ToDictionary(row => (string)row["Name"], row => Convert.ToInt32(row["Id"]));
            return new EAVMasterIds { TitleId = ids.GetValueOrDefault("title"), ImgUrlId = ids.GetValueOrDefault("img_url"), NoteId = ids.GetValueOrDefault("note") };
        }

        /// <summary>
        /// Writes a chapter's line item (the attribute's value, and its label's key in the index; -1 for none) as published version 1.
        /// </summary>
        public static int InsertChapterEAVData(int chapterId, int eavId, int translationKey, string value)
        {
            return Execute("INSERT INTO [EAVData] ([EntityId], [EAVId], [Translation_key], [Value], [Version], [modified_on]) VALUES (@chapterId, @eavId, @key, @value, 1, @now)",
                Params("chapterId", chapterId, "eavId", eavId, "key", translationKey, "value", value, "now", DateTime.Now));
        }

        private const string EAVColumns = "d.[Id], d.[EntityId], d.[EAVId], d.[Translation_key], d.[Value], d.[Version]";

        /// <summary>
        /// For each of the chapter's attributes (of the type, or all), its row of the highest version up to the one given. The
        /// value stored for a translatable attribute is its English text: in another language (given) it is left to the index,
        /// where its Translation_key finds it.
        /// </summary>
        private static List<DTO_FoundationsGuideEAVData> LatestEAVData(int chapterId, int upToVersion, string type = null, string language = "en")
        {
            return Query<DTO_FoundationsGuideEAVData>("SELECT " + EAVColumns.Replace("d.[Value]", "CASE WHEN m.[Translatable] = 1 AND @language <> 'en' THEN NULL ELSE d.[Value] END AS Value")
                    + @" FROM [EAVData] d INNER JOIN [EAVMaster] m ON m.[Id] = d.[EAVId]
                    WHERE d.[EntityId] = @chapterId AND (@type IS NULL OR m.[Type] = @type) AND d.[Version] = (SELECT MAX(v.[Version]) FROM [EAVData] v
                          WHERE v.[EntityId] = d.[EntityId] AND v.[EAVId] = d.[EAVId] AND v.[Version] <= @version) ORDER BY m.[Id]",
                Params("chapterId", chapterId, "type", type, "version", upToVersion, "language", language));
        }

        public static List<DTO_FoundationsGuideEAVData> GetPublishedEAVData(int chapterId, string language, int version)
        {
            return LatestEAVData(chapterId, Math.Min(version, DraftVersion - 1), language: language);
        }

        /// <summary>
        /// The chapter's line items as being edited: the draft where there is one, else the latest published.
        /// </summary>
        public static List<DTO_FoundationsGuideEAVData> GetDraftEAVData(int chapterId, string language)
        {
            return LatestEAVData(chapterId, DraftVersion, language: language);
        }

        public static List<DTO_FoundationsGuideEAVData> GetSimpleEAVData(int chapterId)
        {
            return LatestEAVData(chapterId, DraftVersion - 1, "simple");
        }

        public static List<DTO_FoundationsGuideEAVData> GetComplexEAVData(int chapterId)
        {
            return LatestEAVData(chapterId, DraftVersion - 1, "complex");
        }

        /// <summary>
        /// Gives the chapter's image a draft with the new address; whether it was written.
        /// </summary>
        public static bool UpdateDraftImageURL(int chapterId, string newUrl)
        {
            var parameters = Params("chapterId", chapterId, "url", newUrl, "draft", DraftVersion, "now", DateTime.Now);
            const string imageRows = "[EntityId] = @chapterId AND [EAVId] IN (SELECT [Id] FROM [EAVMaster] WHERE [Name] = 'img_url')";
            if (Execute("UPDATE [EAVData] SET [Value] = @url, [modified_on] = @now WHERE [Version] = @draft AND " + imageRows, parameters) > 0)
                return true;
            return Execute(@"INSERT INTO [EAVData] ([EntityId], [EAVId], [Translation_key], [Value], [Version], [modified_on])
                             SELECT [EntityId], [EAVId], [Translation_key], @url, @draft, @now FROM [EAVData] WHERE [Id] = (SELECT MAX([Id]) FROM [EAVData] WHERE " + imageRows + ")", parameters) > 0;
        }

        public static List<DTO_FoundationsGuideEAVData> GetDocumentsToPublish()
        {
            return Query<DTO_FoundationsGuideEAVData>("SELECT " + EAVColumns + " FROM [EAVData] d WHERE d.[Version] = @draft ORDER BY d.[Id]", Params("draft", DraftVersion));
        }

        /// <summary>
        /// Publishes the drafts as the version given, with their values as given.
        /// </summary>
        public static bool UpdateAllDocumentVersions(List<DTO_FoundationsGuideEAVData> entries, int newVersion)
        {
            foreach (DTO_FoundationsGuideEAVData entry in entries)
                Execute("UPDATE [EAVData] SET [Version] = @version, [Value] = @value, [modified_on] = @now WHERE [Id] = @id",
                    Params("version", newVersion, "value", entry.Value, "now", DateTime.Now, "id", entry.Id));
            return true;
        }

        public static int GetHighestVersion()
        {
            return Query<int?>("SELECT MAX([Version]) FROM [EAVData] WHERE [Version] < @draft", Params("draft", DraftVersion)).FirstOrDefault() ?? 1;
        }

        /// <summary>
        /// The published version of the guide in use.
        /// </summary>
        public static int GetGuideVersion()
        {
            return Query<int?>("SELECT [Version] FROM [ContentGuide] WHERE [deleted_on] IS NULL ORDER BY [Id] DESC").FirstOrDefault() ?? 1;
        }

        public static int UpdateGuideVersion(int version)
        {
            return Execute("UPDATE [ContentGuide] SET [Version] = @version, [modified_on] = @now WHERE [deleted_on] IS NULL", Params("version", version, "now", DateTime.Now));
        }

        public static int AddContentGuideAudit(DTO_ContentGuideAudit audit)
        {
            return ContentGuideAuditDAL.AddContentGuideAudit(audit);
        }

        /// <summary>
        /// The chapter's lock (LockedBy null when no one holds it); null when there is no such chapter.
        /// </summary>
        public static DTO_ChapterLock GetChapterLock(int chapterId)
        {
            return Query<DTO_ChapterLock>("SELECT [Id] AS ChapterId, [LockedBy], [LockedAt], [LastActivityAt] FROM [ContentGuideChapter] WHERE [Id] = @chapterId",
                Params("chapterId", chapterId)).FirstOrDefault();
        }

        /// <summary>
        /// Gives the user the chapter when no one holds it, the user does, or its holder's lock has expired; whether the user has it.
        /// </summary>
        public static bool AcquireChapterLock(int chapterId, string userId)
        {
            return Execute(@"UPDATE [ContentGuideChapter] SET [LockedBy] = @userId, [LockedAt] = @now, [LastActivityAt] = @now
                             WHERE [Id] = @chapterId AND ([LockedBy] IS NULL OR [LockedBy] = @userId OR [LastActivityAt] IS NULL OR [LastActivityAt] < @cutoff)",
                Params("userId", userId, "now", DateTime.UtcNow, "chapterId", chapterId, "cutoff", DateTime.UtcNow.AddMinutes(-LockExpirationMinutes))) > 0;
        }

        /// <summary>
        /// Marks the user's live lock active now; whether the user holds it.
        /// </summary>
        public static bool RefreshChapterLock(int chapterId, string userId)
        {
            return Execute("UPDATE [ContentGuideChapter] SET [LastActivityAt] = @now WHERE [Id] = @chapterId AND [LockedBy] = @userId AND [LastActivityAt] >= @cutoff",
                Params("now", DateTime.UtcNow, "chapterId", chapterId, "userId", userId, "cutoff", DateTime.UtcNow.AddMinutes(-LockExpirationMinutes))) > 0;
        }

        public static bool ReleaseChapterLock(int chapterId, string userId)
        {
            return Execute("UPDATE [ContentGuideChapter] SET [LockedBy] = NULL, [LockedAt] = NULL, [LastActivityAt] = NULL WHERE [Id] = @chapterId AND [LockedBy] = @userId",
                Params("chapterId", chapterId, "userId", userId)) > 0;
        }

        /// <summary>
        /// Releases the locks with no activity for the lock's minutes; how many.
        /// </summary>
        public static int CleanupExpiredChapterLocks()
        {
            return Execute("UPDATE [ContentGuideChapter] SET [LockedBy] = NULL, [LockedAt] = NULL, [LastActivityAt] = NULL WHERE [LockedBy] IS NOT NULL AND [LastActivityAt] < @cutoff",
                Params("cutoff", DateTime.UtcNow.AddMinutes(-LockExpirationMinutes)));
        }
    }
}
