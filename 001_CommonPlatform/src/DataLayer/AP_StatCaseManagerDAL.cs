using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The active panel's stat cases (NTSPCase: the form's fields as JSON, the parent case it is linked to, the case it was
    /// merged into), their notes (NTSPCaseNote), and the choices of the form's lists (NTSPElement, by list).
    /// </summary>
    public class AP_StatCaseManagerDAL : BaseDAL
    {
        private const string CaseColumns = "[CaseId], [ParentCaseId], [fk_ConsultService], [fk_FollowUp]";
        private const string NoteColumns = "[Id], [CaseId], [Note], [NoteType], [PostedByUserId], [ts_CreationDateTime], [tzCode], [ExamCompleted]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("NTSPCase", @"CREATE TABLE [NTSPCase] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [CaseId] NVARCHAR(64) NOT NULL,
                [ParentCaseId] NVARCHAR(64) NULL,
                [MergedIntoCaseId] NVARCHAR(64) NULL,
                [AccessionNumber] NVARCHAR(64) NULL,
                [State] INT NOT NULL DEFAULT (0),
                [ClaimedByUserId] INT NOT NULL DEFAULT (0),
                [fk_ConsultService] INT NOT NULL DEFAULT (-1),
                [fk_FollowUp] INT NOT NULL DEFAULT (-1),
                [Symptoms] NVARCHAR(MAX) NULL,
                [FormData] NVARCHAR(MAX) NULL,
                [LastUpdatedByUserId] INT NOT NULL,
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SchemaInitHelper.check_create_table("NTSPCaseNote", @"CREATE TABLE [NTSPCaseNote] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [CaseId] NVARCHAR(64) NOT NULL,
                [Note] NVARCHAR(MAX) NULL,
                [NoteType] NVARCHAR(32) NOT NULL,
                [PostedByUserId] INT NOT NULL,
                [ts_CreationDateTime] DATETIME NOT NULL,
                [tzCode] NVARCHAR(64) NULL,
                [ExamCompleted] BIT NOT NULL DEFAULT (0))");
            SchemaInitHelper.check_create_table("NTSPElement", @"CREATE TABLE [NTSPElement] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [List] NVARCHAR(64) NOT NULL,
                [Name] NVARCHAR(256) NOT NULL,
                [DisplayOrder] INT NOT NULL DEFAULT (0))");
        }

        /// <summary>
        /// Writes the case (new, or over the one of its id); the case's row id.
        /// </summary>
        public static int SaveCase(string caseId, string accessionNumber, int state, int consultService, int followUp, string symptoms, string formData, int userId)
        {
            var parameters = new Dictionary<string, object> { { "caseId", caseId }, { "accessionNumber", accessionNumber }, { "state", state },
                { "consultService", consultService }, { "followUp", followUp }, { "symptoms", symptoms }, { "formData", formData }, { "userId", userId }, { "now", DateTime.Now } };
            int? id = Query<int?>("SELECT [Id] FROM [NTSPCase] WHERE [CaseId] = @caseId", parameters).FirstOrDefault();
            if (id.HasValue)
            {
                Execute(@"UPDATE [NTSPCase] SET [AccessionNumber] = @accessionNumber, [State] = @state, [fk_ConsultService] = @consultService, [fk_FollowUp] = @followUp,
                              [Symptoms] = @symptoms, [FormData] = @formData, [LastUpdatedByUserId] = @userId, [LastUpdatedOn] = @now WHERE [Id] = " + id.Value, parameters);
                return id.Value;
            }
            return ExecuteAndReturnIdentity(@"INSERT INTO [NTSPCase] ([CaseId], [AccessionNumber], [State], [fk_ConsultService], [fk_FollowUp], [Symptoms], [FormData], [LastUpdatedByUserId], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@caseId, @accessionNumber, @state, @consultService, @followUp, @symptoms, @formData, @userId, @now, @now)", parameters);
        }

        /// <summary>
        /// The case's form fields as JSON and its symptoms; null when there is no such case.
        /// </summary>
        public static Tuple<string, string> GetCaseData(string caseId)
        {
            var rows = Query("SELECT [FormData], [Symptoms] FROM [NTSPCase] WHERE [CaseId] = @caseId", new Dictionary<string, object> { { "caseId", caseId } }).Tables[0].Rows;
            return rows.Count == 0 ? null : Tuple.Create(rows[0]["FormData"] as string, rows[0]["Symptoms"] as string);
        }

        /// <summary>
        /// The case and the cases linked to it as their parent, that are not merged away.
        /// </summary>
        public static List<DTO_NTSPCase> GetCaseFamily(string caseId)
        {
            return Query<DTO_NTSPCase>("SELECT " + CaseColumns + " FROM [NTSPCase] WHERE ([CaseId] = @caseId OR [ParentCaseId] = @caseId) AND [MergedIntoCaseId] IS NULL ORDER BY [Id]",
                new Dictionary<string, object> { { "caseId", caseId } });
        }

        /// <summary>
        /// The cases in the state (0: any), of the accession number (when one is given) and claimed by the user (0: anyone).
        /// </summary>
        public static List<DTO_AP_StatCase> GetStatCases(DTO_AP_StatCase filter)
        {
            return Query<DTO_AP_StatCase>(@"SELECT [AccessionNumber] AS accessionnumber, [ClaimedByUserId] AS claimedbyuserid, [State] AS state FROM [NTSPCase]
                                            WHERE [MergedIntoCaseId] IS NULL AND (@state = 0 OR [State] = @state) AND (@accessionNumber IS NULL OR [AccessionNumber] = @accessionNumber)
                                              AND (@claimedBy = 0 OR [ClaimedByUserId] = @claimedBy) ORDER BY [LastUpdatedOn] DESC",
                new Dictionary<string, object> { { "state", filter.state }, { "accessionNumber", string.IsNullOrEmpty(filter.accessionnumber) ? null : filter.accessionnumber }, { "claimedBy", filter.claimedbyuserid } });
        }

        public static bool CaseExists(string caseId)
        {
            return Query<int>("SELECT COUNT(*) FROM [NTSPCase] WHERE [CaseId] = @caseId", new Dictionary<string, object> { { "caseId", caseId } }).First() > 0;
        }

        /// <summary>
        /// Links the case to its parent (none when the parent is null); the rows written.
        /// </summary>
        public static int SetParentCase(string caseId, string parentCaseId, int userId)
        {
            return Execute("UPDATE [NTSPCase] SET [ParentCaseId] = @parentCaseId, [LastUpdatedByUserId] = @userId, [LastUpdatedOn] = @now WHERE [CaseId] = @caseId",
                new Dictionary<string, object> { { "caseId", caseId }, { "parentCaseId", parentCaseId }, { "userId", userId }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// Moves the source case's notes and linked cases to the target, and marks the source merged into it; the rows written.
        /// </summary>
        public static int MergeCases(string sourceCaseId, string targetCaseId, int userId)
        {
            var parameters = new Dictionary<string, object> { { "source", sourceCaseId }, { "target", targetCaseId }, { "userId", userId }, { "now", DateTime.Now } };
            Execute("UPDATE [NTSPCaseNote] SET [CaseId] = @target WHERE [CaseId] = @source", parameters);
            Execute("UPDATE [NTSPCase] SET [ParentCaseId] = @target WHERE [ParentCaseId] = @source", parameters);
            return Execute("UPDATE [NTSPCase] SET [MergedIntoCaseId] = @target, [LastUpdatedByUserId] = @userId, [LastUpdatedOn] = @now WHERE [CaseId] = @source", parameters);
        }

        public static int AddCaseNote(DTO_NTSPCaseNote note)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [NTSPCaseNote] ([CaseId], [Note], [NoteType], [PostedByUserId], [ts_CreationDateTime], [tzCode], [ExamCompleted])
                                              VALUES (@caseId, @note, @noteType, @postedBy, @createdOn, @tzCode, @examCompleted)",
                new Dictionary<string, object> { { "caseId", note.CaseId }, { "note", note.Note }, { "noteType", note.NoteType }, { "postedBy", note.PostedByUserId },
                    { "createdOn", note.ts_CreationDateTime }, { "tzCode", note.tzCode }, { "examCompleted", note.ExamCompleted } });
        }

        /// <summary>
        /// The case's notes of the types given, oldest first.
        /// </summary>
        public static List<DTO_NTSPCaseNote> GetCaseNotes(string caseId, List<string> noteTypes)
        {
            var parameters = new Dictionary<string, object> { { "caseId", caseId } };
            for (int i = 0; i < noteTypes.Count; i++)
                parameters["type" + i] = noteTypes[i];
            return Query<DTO_NTSPCaseNote>("SELECT " + NoteColumns + " FROM [NTSPCaseNote] WHERE [CaseId] = @caseId AND [NoteType] IN ("
                + string.Join(", ", noteTypes.Select((type, i) => "@type" + i).DefaultIfEmpty("NULL")) + ") ORDER BY [ts_CreationDateTime], [Id]", parameters);
        }

        /// <summary>
        /// The choices of each of the form's lists, by list name.
        /// </summary>
        public static ILookup<string, DTO_NTSPElement> GetElements()
        {
            return Query("SELECT [List], [Id], [Name] FROM [NTSPElement] ORDER BY [List], [DisplayOrder], [Name]").Tables[0].Rows.Cast<System.Data.DataRow>()
                .ToLookup(row => (string)row["List"], row => new DTO_NTSPElement { Id = Convert.ToInt32(row["Id"]), Name = (string)row["Name"] });
        }
    }
}
