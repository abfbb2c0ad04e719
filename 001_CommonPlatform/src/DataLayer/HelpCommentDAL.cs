using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The notes of help requests (HelpComment): comments and attachments (a stored object), each with its guid; deleted notes are kept, marked.
    /// </summary>
    public class HelpCommentDAL : BaseDAL
    {
        private const string NoteColumns = @"c.[Id], c.[HelpRequestId], c.[UserId], c.[Note], c.[NoteGuid], c.[NoteType], c.[ALObjectId], c.[Deleted], c.[CreatedOn], c.[LastUpdatedOn],
                                             u.[FirstName], u.[LastName]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("HelpComment", @"CREATE TABLE [HelpComment] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [HelpRequestId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [Note] NVARCHAR(4000) NULL,
                [NoteGuid] NVARCHAR(64) NOT NULL,
                [NoteType] NVARCHAR(32) NOT NULL,
                [ALObjectId] INT NULL,
                [Deleted] BIT NOT NULL DEFAULT (0),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// Writes the note (a new guid when it has none); the note written, with its id and guid.
        /// </summary>
        public static DTO_HelpComment CreateNewHelpRequestComment(DTO_HelpComment comment, DTO_User user)
        {
            comment.NoteGuid ??= Guid.NewGuid().ToString();
            comment.Id = ExecuteAndReturnIdentity(@"INSERT INTO [HelpComment] ([HelpRequestId], [UserId], [Note], [NoteGuid], [NoteType], [ALObjectId], [CreatedOn], [LastUpdatedOn])
                                                    VALUES (@helpRequestId, @userId, @note, @noteGuid, @noteType, @alObjectId, @now, @now)",
                new Dictionary<string, object> { { "helpRequestId", comment.HelpRequestId }, { "userId", comment.UserId }, { "note", comment.Note }, { "noteGuid", comment.NoteGuid },
                    { "noteType", comment.noteType.ToString() }, { "alObjectId", comment.ALObjectId }, { "now", comment.CreatedOn == default ? DateTime.Now : comment.CreatedOn } });
            return comment;
        }

        /// <summary>
        /// The request's notes that are not deleted, oldest first, with their writers' names.
        /// </summary>
        public static List<DTO_HelpComment> GetHelpRequestNotes(int helpRequestId, DTO_User user)
        {
            return Query<DTO_HelpComment>("SELECT " + NoteColumns + @" FROM [HelpComment] c LEFT JOIN [Users] u ON u.[Id] = c.[UserId]
                                           WHERE c.[HelpRequestId] = @helpRequestId AND c.[Deleted] = 0 ORDER BY c.[CreatedOn], c.[Id]",
                new Dictionary<string, object> { { "helpRequestId", helpRequestId } });
        }

        public static DTO_HelpComment GetHelpRequestNoteById(int id)
        {
            return Query<DTO_HelpComment>("SELECT " + NoteColumns + " FROM [HelpComment] c LEFT JOIN [Users] u ON u.[Id] = c.[UserId] WHERE c.[Id] = @id",
                new Dictionary<string, object> { { "id", id } }).FirstOrDefault();
        }

        /// <summary>
        /// Marks the request's note (by its guid) deleted; the rows written.
        /// </summary>
        public static int DeleteHelpRequestNote(int helpRequestId, string noteGuid, DTO_User user)
        {
            return Execute("UPDATE [HelpComment] SET [Deleted] = 1, [LastUpdatedOn] = @now WHERE [HelpRequestId] = @helpRequestId AND [NoteGuid] = @noteGuid",
                new Dictionary<string, object> { { "helpRequestId", helpRequestId }, { "noteGuid", noteGuid }, { "now", DateTime.Now } });
        }

        public static int DeleteHelpRequestNote(int helpRequestId, int noteId, DTO_User user)
        {
            return Execute("UPDATE [HelpComment] SET [Deleted] = 1, [LastUpdatedOn] = @now WHERE [HelpRequestId] = @helpRequestId AND [Id] = @noteId",
                new Dictionary<string, object> { { "helpRequestId", helpRequestId }, { "noteId", noteId }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The type of the note of the guid, in lower case; empty when there is none.
        /// </summary>
        public static string CheckNoteType(string noteGuid)
        {
            return (Query<string>("SELECT [NoteType] FROM [HelpComment] WHERE [NoteGuid] = @noteGuid", new Dictionary<string, object> { { "noteGuid", noteGuid } })
                .FirstOrDefault() ?? string.Empty).ToLowerInvariant();
        }
    }
}
