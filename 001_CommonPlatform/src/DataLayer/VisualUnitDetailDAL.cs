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
        private const string DetailColumns = @"[Id] AS DetailId, [VisualUnitId], [MetaDataId], [AxisType], [AxisSubType], [DisplayOrder], [AggregateFunction], [MetaDataBinId],
                                               [MeasureSetId], [FilterValue], [FilterDisplayText], [InputFilterType], [ImplicitFilter], [AllowDrillThru], [DrillThruSetId], [SortColumns],
                                               [BusinessParameterId], [SingleValueReportId], [DefaultTargetId]";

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

        /// <summary>
        /// Records a detail of a visual unit; its id.
        /// </summary>
        public int Create(DTO_VisualUnitDetail detail, int visualUnitId)
        {
            return ExecuteAndReturnIdentity(@"INSERT INTO [VisualUnitDetail] ([VisualUnitId], [MetaDataId], [AxisType], [AxisSubType], [DisplayOrder], [AggregateFunction], [MetaDataAggregateId],
                                                  [MetaDataBinId], [MeasureSetId], [FilterValue], [FilterDisplayText], [InputFilterType], [ImplicitFilter], [AllowDrillThru], [DrillThruSetId],
                                                  [SortColumns], [BusinessParameterId], [SingleValueReportId], [DefaultTargetId], [CreatedOn], [LastUpdatedOn])
                                              VALUES (@visualUnitId, @metaDataId, @axisType, @axisSubType, @displayOrder, @aggregateFunction, @aggregateId, @binId, @measureSetId,
                                                  @filterValue, @filterDisplayText, @inputFilterType, @implicitFilter, @allowDrillThru, @drillThruSetId, @sortColumns, @businessParameterId,
                                                  @singleValueReportId, @defaultTargetId, @now, @now)",
                new Dictionary<string, object>
                {
                    { "visualUnitId", visualUnitId }, { "metaDataId", detail.MetaDataId }, { "axisType", detail.AxisType }, { "axisSubType", (int)detail.AxisSubType },
                    { "displayOrder", detail.DisplayOrder }, { "aggregateFunction", (int)detail.AggregateFunction }, { "aggregateId", detail.MetaDataAggregate?.Id },
                    { "binId", detail.MetaDataBin?.Id ?? 0 }, { "measureSetId", detail.MeasureSet?.Id }, { "filterValue", detail.FilterValue },
                    { "filterDisplayText", detail.FilterDisplayText }, { "inputFilterType", detail.InputFilterType }, { "implicitFilter", detail.ImplicitFilter },
                    { "allowDrillThru", detail.AllowDrillThru }, { "drillThruSetId", detail.DrillThruSetId == 0 ? -1 : detail.DrillThruSetId }, { "sortColumns", detail.SortColumns },
                    { "businessParameterId", detail.BusinessParameterId == 0 ? -1 : detail.BusinessParameterId },
                    { "singleValueReportId", detail.SingleValueReportId == 0 ? -1 : detail.SingleValueReportId },
                    { "defaultTargetId", detail.DefaultTargetId == 0 ? -1 : detail.DefaultTargetId }, { "now", DateTime.Now }
                });
        }

        public int DeleteVisualUnitDetails(int visualUnitId)
        {
            return Execute("DELETE FROM [VisualUnitDetail] WHERE [VisualUnitId] = @visualUnitId", new Dictionary<string, object> { { "visualUnitId", visualUnitId } });
        }

        public static int DeleteVisualUnitDetailList(List<int> visualUnitIds)
        {
            return visualUnitIds.Sum(id => new VisualUnitDetailDAL().DeleteVisualUnitDetails(id));
        }

        public static int UpdateVisualUnitDetails(int detailId, int displayOrder)
        {
            return Execute("UPDATE [VisualUnitDetail] SET [DisplayOrder] = @displayOrder, [LastUpdatedOn] = @now WHERE [Id] = @id",
                new Dictionary<string, object> { { "id", detailId }, { "displayOrder", displayOrder }, { "now", DateTime.Now } });
        }

        /// <summary>
        /// The details of a visual unit with their metadata, bin and aggregate read.
        /// </summary>
        public static List<DTO_VisualUnitDetail> GetVisualUnitDetail(int visualUnitId)
        {
            List<DTO_VisualUnitDetail> details = new VisualUnitDetailDAL().GetVisualUnitDetails(visualUnitId);
            foreach (DTO_VisualUnitDetail detail in details)
            {
                detail.MetaData = MetaDataDAL.GetMetaData(detail.MetaDataId) ?? new DTO_MetaData { FieldKey = detail.MetaDataId };
                detail.MetaDataBin = (detail.MetaDataBin.Id != 0 ? MetaDataDAL.GetMetaDataBin(detail.MetaDataBin.Id, detail.MetaDataId) : null) ?? detail.MetaDataBin;
                detail.MetaDataAggregate = MetaDataDAL.GetMetaDataAggregate(detail.MetaData.DataType, detail.AggregateFunction);
                detail.AggregateFunctionName = detail.AggregateFunction.ToString();
            }
            return details;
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
