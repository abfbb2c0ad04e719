using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Notes on snapshots (SnapshotNote); a deleted one keeps its row with Deleted 'Y'. An instance carries a new note,
    /// to record with CreateNewSnapshotNote.
    /// </summary>
    public class SnapshotNoteDAL : BaseDAL
    {
        public Guid NoteGuid { get; set; }
        public int SnapshotId { get; set; }
        public int UserId { get; set; }
        public string Note { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("SnapshotNote", @"CREATE TABLE [SnapshotNote] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [NoteGuid] NVARCHAR(64) NOT NULL,
                [SnapshotId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [Note] NVARCHAR(MAX) NOT NULL,
                [Deleted] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// Records this note; its id.
        /// </summary>
        public int CreateNewSnapshotNote()
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [SnapshotNote] ([NoteGuid], [SnapshotId], [UserId], [Note], [Deleted], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@guid, @snapshotId, @userId, @note, @deleted, @createdOn, @lastUpdatedOn)",
                new Dictionary<string, object>
                {
                    { "guid", NoteGuid.ToString() }, { "snapshotId", SnapshotId }, { "userId", UserId }, { "note", Note }, { "deleted", Deleted ?? "N" },
                    { "createdOn", CreatedOn }, { "lastUpdatedOn", LastUpdatedOn }
                });
        }

        /// <summary>
        /// The notes on a snapshot of a visual unit, oldest first, with their writers' names.
        /// </summary>
        public List<DTO_SnapshotNote_Details> GetSnapshotNotes(int visualUnitId, Guid snapshotGuid)
        {
            return Query<DTO_SnapshotNote_Details>(@"SELECT n.[Id], n.[NoteGuid], n.[Note], n.[UserId], n.[CreatedOn], s.[SnapshotGuid], s.[VisualUnitId], u.[FirstName], u.[LastName]
                                                     FROM [SnapshotNote] n INNER JOIN [Snapshot] s ON s.[Id] = n.[SnapshotId] LEFT JOIN [Users] u ON u.[Id] = n.[UserId]
                                                     WHERE s.[VisualUnitId] = @visualUnitId AND s.[SnapshotGuid] = @guid AND n.[Deleted] = 'N'
                                                     ORDER BY n.[CreatedOn], n.[Id]",
                new Dictionary<string, object> { { "visualUnitId", visualUnitId }, { "guid", snapshotGuid.ToString() } });
        }

        public int DeleteSnapshotNote(Guid noteGuid)
        {
            return Execute("UPDATE [SnapshotNote] SET [Deleted] = 'Y', [LastUpdatedOn] = @now WHERE [NoteGuid] = @guid AND [Deleted] = 'N'",
                new Dictionary<string, object> { { "guid", noteGuid.ToString() }, { "now", DateTime.Now } });
        }

        public int DeleteSnapshotAllNotes(Guid snapshotGuid)
        {
            return Execute(@"UPDATE [SnapshotNote] SET [Deleted] = 'Y', [LastUpdatedOn] = @now
                             WHERE [Deleted] = 'N' AND [SnapshotId] IN (SELECT s.[Id] FROM [Snapshot] s WHERE s.[SnapshotGuid] = @guid)",
                new Dictionary<string, object> { { "guid", snapshotGuid.ToString() }, { "now", DateTime.Now } });
        }
    }
}
