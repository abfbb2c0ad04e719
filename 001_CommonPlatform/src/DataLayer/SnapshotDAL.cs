using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Snapshots of visual units (Snapshot): the stored chart image (its object guid), who took it and when; a deleted
    /// one keeps its row with Deleted 'Y'. An instance carries a new snapshot, to record with CreateNewSnapshot.
    /// </summary>
    public class SnapshotDAL : BaseDAL
    {
        public Guid SnapshotGuid { get; set; }
        public int VisualUnitId { get; set; }
        public int UserId { get; set; }
        public string Deleted { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastUpdatedOn { get; set; }

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Snapshot", @"CREATE TABLE [Snapshot] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [SnapshotGuid] NVARCHAR(64) NOT NULL,
                [VisualUnitId] INT NOT NULL,
                [UserId] INT NOT NULL,
                [Deleted] NVARCHAR(1) NOT NULL DEFAULT ('N'),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
            SnapshotNoteDAL.Initialize();
        }

        /// <summary>
        /// Records this snapshot; its id.
        /// </summary>
        public int CreateNewSnapshot()
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [Snapshot] ([SnapshotGuid], [VisualUnitId], [UserId], [Deleted], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@guid, @visualUnitId, @userId, @deleted, @createdOn, @lastUpdatedOn)",
                new Dictionary<string, object>
                {
                    { "guid", SnapshotGuid.ToString() }, { "visualUnitId", VisualUnitId }, { "userId", UserId }, { "deleted", Deleted ?? "N" },
                    { "createdOn", CreatedOn }, { "lastUpdatedOn", LastUpdatedOn }
                });
        }

        /// <summary>
        /// The snapshots of a visual unit, newest first.
        /// </summary>
        public List<DTO_SnapshotForFeed> GetSnapshots(int visualUnitId, int userId)
        {
            return Query<DTO_SnapshotForFeed>(@"SELECT [SnapshotGuid] AS Guid, [VisualUnitId] FROM [Snapshot]
                                                WHERE [VisualUnitId] = @visualUnitId AND [Deleted] = 'N' ORDER BY [CreatedOn] DESC, [Id] DESC",
                new Dictionary<string, object> { { "visualUnitId", visualUnitId } });
        }

        public DTO_SnapShot GetSnapshot(int visualUnitId, string snapshotGuid)
        {
            return Query<DTO_SnapShot>(@"SELECT s.[Id], s.[SnapshotGuid], s.[SnapshotGuid] AS RequestGuid, s.[CreatedOn], u.[FirstName], u.[LastName]
                                         FROM [Snapshot] s LEFT JOIN [Users] u ON u.[Id] = s.[UserId]
                                         WHERE s.[VisualUnitId] = @visualUnitId AND s.[SnapshotGuid] = @guid AND s.[Deleted] = 'N'",
                new Dictionary<string, object> { { "visualUnitId", visualUnitId }, { "guid", Helper.ConvertToGuid(snapshotGuid).ToString() } }).FirstOrDefault();
        }

        public int UpdateSnapshotLastUpdatedOn(Guid snapshotGuid)
        {
            return Execute("UPDATE [Snapshot] SET [LastUpdatedOn] = @now WHERE [SnapshotGuid] = @guid",
                new Dictionary<string, object> { { "guid", snapshotGuid.ToString() }, { "now", DateTime.Now } });
        }

        public int DeleteSnapshot(Guid snapshotGuid)
        {
            return Execute("UPDATE [Snapshot] SET [Deleted] = 'Y', [LastUpdatedOn] = @now WHERE [SnapshotGuid] = @guid AND [Deleted] = 'N'",
                new Dictionary<string, object> { { "guid", snapshotGuid.ToString() }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The user's feed: snapshots changed in the last days given, of visual units that the user took or keeps a view of, newest first.
        /// </summary>
        public List<DTO_SnapshotForFeed> GetSnapshotsForFeed(int days, int userId)
        {
            return SearchSnapshotsFeed(days, null, userId);
        }

        /// <summary>
        /// The user's feed narrowed to snapshots whose report's name or notes hold the text.
        /// </summary>
        public List<DTO_SnapshotForFeed> SearchSnapshotsFeed(int days, string searchText, int userId)
        {
            return Query<DTO_SnapshotForFeed>(@"SELECT s.[SnapshotGuid] AS Guid, s.[VisualUnitId] FROM [Snapshot] s
                                                WHERE s.[Deleted] = 'N' AND s.[LastUpdatedOn] >= @since
                                                  AND (s.[UserId] = @userId OR EXISTS (SELECT 1 FROM [UserVisualUnit] uv WHERE uv.[UserId] = @userId AND uv.[VisualUnitId] = s.[VisualUnitId]))
                                                  AND (@search = '%%'
                                                       OR EXISTS (SELECT 1 FROM [VisualUnit] v WHERE v.[Id] = s.[VisualUnitId] AND v.[Name] LIKE @search)
                                                       OR EXISTS (SELECT 1 FROM [SnapshotNote] n WHERE n.[SnapshotId] = s.[Id] AND n.[Deleted] = 'N' AND n.[Note] LIKE @search))
                                                ORDER BY s.[LastUpdatedOn] DESC, s.[Id] DESC",
                new Dictionary<string, object> { { "since", DateTime.Now.AddDays(-days) }, { "userId", userId }, { "search", "%" + (searchText ?? string.Empty) + "%" } });
        }
    }
}
