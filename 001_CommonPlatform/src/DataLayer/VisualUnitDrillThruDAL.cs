using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// Which drill-through set a measure of a visual unit opens: the sets of the measure's fact group, and the one
    /// that a measure (VisualUnitDetail) is set to.
    /// </summary>
    public class VisualUnitDrillThruDAL : BaseDAL
    {
        /// <summary>
        /// The sets of the fact group of the measure (a metadata field), the system default first.
        /// </summary>
        public List<DDTO_DrillThruSetForPresentation> GetDrillThruSets(int measureId)
        {
            return Query<DDTO_DrillThruSetForPresentation>(@"SELECT s.[Id], s.[Name] AS SetName, CASE WHEN s.[isDefault] = 1 THEN 1 ELSE 0 END AS IsSystemDefault
                                                             FROM [MetaDataDrillThruSet] s
                                                             WHERE s.[DeletedOn] IS NULL AND s.[FactGroupName] IN (SELECT f.[FactGroupName] FROM [MetaDataField] f WHERE f.[FieldKey] = @measureId)
                                                             ORDER BY s.[isDefault] DESC, s.[Name]",
                new Dictionary<string, object> { { "measureId", measureId } });
        }

        /// <summary>
        /// The set given, or, for -1, the default set of the measure's fact group; null when there is none.
        /// </summary>
        public static DDTO_DrillThruSet GetDrillThruSet(int drillThruSetId, int measureId)
        {
            if (drillThruSetId > -1)
                return Query<DDTO_DrillThruSet>("SELECT [Id] FROM [MetaDataDrillThruSet] WHERE [Id] = @id AND [DeletedOn] IS NULL",
                    new Dictionary<string, object> { { "id", drillThruSetId } }).FirstOrDefault();
            return new VisualUnitDrillThruDAL().GetDrillThruSets(measureId).Where(set => set.IsSystemDefault)
                .Select(set => new DDTO_DrillThruSet { Id = set.Id }).FirstOrDefault();
        }

        /// <summary>
        /// Sets the drill-through set and sort columns that a measure of a visual unit opens; the rows written.
        /// </summary>
        public int SetDrillThruSetDefaultForMeasure(int visualUnitDetailId, int drillThruSetId, string sortColumns)
        {
            return Execute("UPDATE [VisualUnitDetail] SET [DrillThruSetId] = @drillThruSetId, [SortColumns] = @sortColumns, [LastUpdatedOn] = @now WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", visualUnitDetailId }, { "drillThruSetId", drillThruSetId }, { "sortColumns", sortColumns }, { "now", DateTime.Now } });
        }
    }
}
