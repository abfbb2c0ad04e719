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
    }
}
