using System;
using System.Collections.Generic;
using System.Linq;
using Foundations.CommonPlatform.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer
{
    /// <summary>
    /// The measures, dimensions and filters of visual units (VisualUnitDetail).
    /// </summary>
    public class VisualUnitDetailDAL : BaseDAL
    {
        private const string DetailColumns = @"[Id] AS DetailId, [VisualUnitId], [MetaDataId], [AxisType], [AxisSubType], [DisplayOrder], [AggregateFunction], [FilterValue],
                                               [FilterDisplayText], [InputFilterType], [ImplicitFilter], [AllowDrillThru], [DrillThruSetId], [SortColumns], [BusinessParameterId],
                                               [SingleValueReportId], [DefaultTargetId]";

        public static void Initialize()
        {
            SchemaInitHelper.check_create_table("VisualUnitDetail", @"CREATE TABLE [VisualUnitDetail] (
                [Id] INT IDENTITY(1,1) PRIMARY KEY,
                [VisualUnitId] INT NOT NULL,
                [MetaDataId] INT NOT NULL,
                [AxisType] NVARCHAR(32) NOT NULL,
                [AxisSubType] INT NOT NULL DEFAULT (0),
                [DisplayOrder] INT NOT NULL DEFAULT (0),
                [AggregateFunction] INT NOT NULL DEFAULT (0),
                [MetaDataAggregateId] INT NULL,
                [MetaDataBinId] INT NULL,
                [MeasureSetId] INT NULL,
                [FilterValue] NVARCHAR(MAX) NULL,
                [FilterDisplayText] NVARCHAR(MAX) NULL,
                [InputFilterType] INT NOT NULL DEFAULT (0),
                [ImplicitFilter] BIT NOT NULL DEFAULT (0),
                [AllowDrillThru] NVARCHAR(1) NULL,
                [DrillThruSetId] INT NOT NULL DEFAULT (-1),
                [SortColumns] NVARCHAR(1024) NULL,
                [BusinessParameterId] INT NOT NULL DEFAULT (-1),
                [SingleValueReportId] INT NOT NULL DEFAULT (-1),
                [DefaultTargetId] INT NOT NULL DEFAULT (-1),
                [CreatedOn] DATETIME NOT NULL,
                [LastUpdatedOn] DATETIME NOT NULL)");
        }

        public List<DTO_VisualUnitDetail> GetVisualUnitDetails(int visualUnitId)
        {
            return Query<DTO_VisualUnitDetail>("SELECT " + DetailColumns + " FROM [VisualUnitDetail] WHERE [VisualUnitId] = @visualUnitId ORDER BY [AxisType], [DisplayOrder], [Id]",
                new Dictionary<string, object> { { "visualUnitId", visualUnitId } });
        }

        /// <summary>
        /// A detail of the (preview) visual unit, with the drill-through set and sort chosen on it; null when there is none.
        /// </summary>
        public static DTO_VisualUnitDetail GetVisualUnitDetailfromPreview(int visualUnitId, int visualUnitDetailId)
        {
            return Query<DTO_VisualUnitDetail>("SELECT " + DetailColumns + " FROM [VisualUnitDetail] WHERE [VisualUnitId] = @visualUnitId AND [Id] = @detailId",
                new Dictionary<string, object> { { "visualUnitId", visualUnitId }, { "detailId", visualUnitDetailId } }).FirstOrDefault();
        }
    }
}
