using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Rubrics (Rubric): a user's grading of a measure against a target, which may be e-mailed; a user's rubric on a
    /// visual unit's measure stands in UserVisualUnitDetail.
    /// </summary>
    public class RubricDAL : BaseDAL
    {
        private const string RubricColumns = @"[Id], [UserId], [MetaDataId], [DataType] AS _DataType, [AggregateFunction] AS _AggregateFunction, [TargetId], [EmailNotify] AS emailnotify,
                                               [LastNotifiedOn], [CreatedOn], [LastUpdatedOn]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("Rubric", @"CREATE TABLE [Rubric] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [UserId] INT NOT NULL,
                [MetaDataId] INT NOT NULL,
                [DataType] INT NOT NULL DEFAULT (0),
                [AggregateFunction] INT NOT NULL DEFAULT (0),
                [TargetId] INT NOT NULL,
                [EmailNotify] BIT NOT NULL DEFAULT (0),
                [LastNotifiedOn] DATETIME NULL,
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
        }

        /// <summary>
        /// Records a rubric; its id.
        /// </summary>
        public int AddNewRubric(DTO_Rubric rubric)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [Rubric] ([UserId], [MetaDataId], [DataType], [AggregateFunction], [TargetId], [EmailNotify], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@userId, @metaDataId, @dataType, @aggregate, @targetId, @emailNotify, @now, @now)",
                new Dictionary<string, object>
                {
                    { "userId", rubric.UserId }, { "metaDataId", rubric.MetaDataId }, { "dataType", (int)rubric._DataType }, { "aggregate", (int)rubric._AggregateFunction },
                    { "targetId", rubric.TargetId }, { "emailNotify", rubric.emailnotify }, { "now", DateTime.Now }
                });
        }

        public DTO_Rubric GetRubricDetail(int rubricId)
        {
            return Query<DTO_Rubric>("SELECT " + RubricColumns + " FROM [Rubric] WHERE [Id] = @id", new Dictionary<string, object> { { "id", rubricId } }).FirstOrDefault();
        }

        public static DTO_Rubric GetRubricByTargetAndUser(int targetId, int userId)
        {
            return Query<DTO_Rubric>("SELECT " + RubricColumns + " FROM [Rubric] WHERE [TargetId] = @targetId AND [UserId] = @userId ORDER BY [Id] DESC",
                new Dictionary<string, object> { { "targetId", targetId }, { "userId", userId } }).FirstOrDefault();
        }

        /// <summary>
        /// Writes the target that a rubric grades against and whether it is e-mailed.
        /// </summary>
        public static int UpdateRubricRange(DTO_Rubric rubric)
        {
            return Execute("UPDATE [Rubric] SET [TargetId] = @targetId, [EmailNotify] = @emailNotify, [LastUpdatedOn] = @now WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", rubric.Id }, { "targetId", rubric.TargetId }, { "emailNotify", rubric.emailnotify }, { "now", DateTime.Now } });
        }

        public int DeleteRubric(int rubricId)
        {
            return Execute("DELETE FROM [Rubric] WHERE [Id] = @id", new Dictionary<string, object> { { "id", rubricId } });
        }

        /// <summary>
        /// The e-mailed rubrics not yet notified today.
        /// </summary>
        public List<DTO_Rubric> GetAllDueKMIRubricDetailsNew()
        {
            return Query<DTO_Rubric>("SELECT " + RubricColumns + " FROM [Rubric] WHERE [EmailNotify] = 1 AND ([LastNotifiedOn] IS NULL OR [LastNotifiedOn] < @today) ORDER BY [Id]",
                new Dictionary<string, object> { { "today", DateTime.Today } });
        }

        public static int UpdateRubricLastNotified(int rubricId)
        {
            return Execute("UPDATE [Rubric] SET [LastNotifiedOn] = @now WHERE [Id] = @id", new Dictionary<string, object> { { "id", rubricId }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// Drops the rubrics that users keep on the visual units given.
        /// </summary>
        public static int DeleteOrphanVuRubric(List<int> visualUnitIds)
        {
            return visualUnitIds.Sum(id => Execute("DELETE FROM [Rubric] WHERE [Id] IN (SELECT d.[RubricId] FROM [UserVisualUnitDetail] d WHERE d.[VisualUnitId] = @id)",
                new Dictionary<string, object> { { "id", id } }));
        }
    }
}
