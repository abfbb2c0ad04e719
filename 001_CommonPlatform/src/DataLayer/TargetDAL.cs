using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Targets of measures (Target; SchemaInitDAL.Initialize_TargetsSchema creates the tables): a report's default
    /// target stands on its detail, a user's own in UserVisualUnitTarget.
    /// </summary>
    public class TargetDAL : BaseDAL
    {
        /// <summary>
        /// A target; an empty one (Id 0) when there is none.
        /// </summary>
        public DTO_Target FillTarget(int targetId)
        {
            return Query<DTO_Target>("SELECT [Id], [TargetInputType], [TargetType], [TargetValue] FROM [Target] WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", targetId } }).FirstOrDefault() ?? new DTO_Target();
        }

        /// <summary>
        /// The target that a user set for a measure (with its aggregate, and the single-value report it stands for) of a visual unit; null when there is none.
        /// </summary>
        public DTO_VisualUnitTarget GetUserVisualUnitTargetInfo(int userId, int visualUnitId, int metaDataId, HLAggregateFunction aggregateFunction, int subVisualUnitId)
        {
            return Query<DTO_VisualUnitTarget>(@"SELECT [TargetId] FROM [UserVisualUnitTarget]
                                                 WHERE [UserId] = @userId AND [VisualUnitId] = @visualUnitId AND [MetaDataId] = @metaDataId
                                                   AND ISNULL([AggregateFunction], '') = @aggregateFunction AND [SubVisualUnitId] = @subVisualUnitId",
                new Dictionary<string, object>
                {
                    { "userId", userId }, { "visualUnitId", visualUnitId }, { "metaDataId", metaDataId },
                    { "aggregateFunction", aggregateFunction.ToString() }, { "subVisualUnitId", subVisualUnitId }
                }).FirstOrDefault();
        }

        public DTO_Target GetTargetInfo(int targetId)
        {
            return FillTarget(targetId);
        }

        /// <summary>
        /// Records a target; its id.
        /// </summary>
        public int InsertTarget(DTO_Target target)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [Target] ([TargetInputType], [TargetType], [TargetValue], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@inputType, @type, @value, @now, @now)", TargetParameters(target));
        }

        public int UpdateTarget(DTO_Target target)
        {
            return Execute("UPDATE [Target] SET [TargetInputType] = @inputType, [TargetType] = @type, [TargetValue] = @value, [LastUpdatedOn] = @now WHERE [Id] = @id",
                TargetParameters(target));
        }

        public static int DeleteTarget(int targetId)
        {
            return Execute("DELETE FROM [Target] WHERE [Id] = @id", new Dictionary<string, object> { { "id", targetId } });
        }

        /// <summary>
        /// Drops the target that a rubric grades against.
        /// </summary>
        public int DeleteRubricTarget(int rubricId)
        {
            return Execute("DELETE FROM [Target] WHERE [Id] IN (SELECT r.[TargetId] FROM [Rubric] r WHERE r.[Id] = @rubricId)",
                new Dictionary<string, object> { { "rubricId", rubricId } });
        }

        /// <summary>
        /// Makes a target the default of a visual unit's measure (with its aggregate, and the single-value report it stands for); -1 removes it.
        /// </summary>
        public static int UpdateVisualUnitTarget(int visualUnitId, int metaDataId, string aggregateFunction, int targetId, int subVisualUnitId)
        {
            return Execute(@"UPDATE [VisualUnitDetail] SET [DefaultTargetId] = @targetId, [LastUpdatedOn] = @now
                             WHERE [VisualUnitId] = @visualUnitId AND [MetaDataId] = @metaDataId AND [AxisType] = 'M' AND [AggregateFunction] = @aggregate
                               AND [SingleValueReportId] = @subVisualUnitId",
                new Dictionary<string, object>
                {
                    { "visualUnitId", visualUnitId }, { "metaDataId", metaDataId }, { "aggregate", (int)EnumParse<HLAggregateFunction>(aggregateFunction) },
                    { "targetId", targetId }, { "subVisualUnitId", subVisualUnitId }, { "now", DateTime.Now }
                });
        }

        public int InsertUserVisualUnitTarget(DTO_UserVisualUnitTarget userTarget)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [UserVisualUnitTarget] ([UserId], [VisualUnitId], [MetaDataId], [AggregateFunction], [SubVisualUnitId], [TargetId])
                                              VALUES (@userId, @visualUnitId, @metaDataId, @aggregate, @subVisualUnitId, @targetId)",
                new Dictionary<string, object>
                {
                    { "userId", userTarget.UserId }, { "visualUnitId", userTarget.VisualUnitId }, { "metaDataId", userTarget.MetaDataId },
                    { "aggregate", userTarget.AggregateFunction ?? string.Empty }, { "subVisualUnitId", userTarget.SubVisualUnitId }, { "targetId", userTarget.TargetId }
                });
        }

        public static int DeleteUserVisualUnitTarget(int visualUnitId, int userId, int metaDataId, string aggregateFunction, int subVisualUnitId)
        {
            return Execute(@"DELETE FROM [UserVisualUnitTarget] WHERE [VisualUnitId] = @visualUnitId AND [UserId] = @userId AND [MetaDataId] = @metaDataId
                               AND ISNULL([AggregateFunction], '') = @aggregate AND [SubVisualUnitId] = @subVisualUnitId",
                new Dictionary<string, object>
                {
                    { "visualUnitId", visualUnitId }, { "userId", userId }, { "metaDataId", metaDataId }, { "aggregate", aggregateFunction ?? string.Empty },
                    { "subVisualUnitId", subVisualUnitId }
                });
        }

        private static Dictionary<string, object> TargetParameters(DTO_Target target)
        {
            return new Dictionary<string, object>
            {
                { "id", target.Id }, { "inputType", target.TargetInputType }, { "type", (int)target.TargetType }, { "value", target.TargetValue }, { "now", DateTime.Now }
            };
        }
    }
}
