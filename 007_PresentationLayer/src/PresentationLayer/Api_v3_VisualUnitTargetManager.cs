/*
 * Target and rubric payloads for visual units. VisualUnitApiDTO_Target describes a target value
 * for a measure and aggregate on a visual unit, and VisualUnitApiDTO_Rubric carries rubric and
 * notification settings with nested target info. ApiDto_DeleteVUTarget identifies a target by
 * visual unit, metadata id and aggregate function.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer.Utils.FoundationsRequest;

namespace ValtaTo.PresentationLayer;

public class VisualUnitApiDTO_Target : ApiDTO
{
    public int defaultTargetId { get; set; }
    public int userTargetId { get; set; }
    public int dashBoardId { get; set; }
    public int visualUnitId { get; set; }
    public int metaDataId { get; set; }
    public string aggregateFunction { get; set; }
    public int targetType { get; set; }
    /// <summary>
    /// Nullable, so a request without a value arrives as null rather than 0.
    /// </summary>
    public float? targetValue { get; set; }
    public bool changePreset { get; set; }
    public bool usePreset { get; set; }
    public int TargetInputType { get; set; }
    public int userRubricId { get; set; }
    public bool emailNotifyOnce { get; set; }
    public bool setKMI { get; set; }
    public Helper.HLDataType DataType { get; set; }
    public int subvisualUnitId { get; set; }
    /// <summary>
    /// Only aggregateFunction is defaulted; the ids stay 0 here, whereas ApiDto_DeleteVUTarget
    /// starts its ids at -1.
    /// </summary>
    public VisualUnitApiDTO_Target() : base()
    {
        aggregateFunction = string.Empty;
    }
}

public class VisualUnitApiDTO_Rubric: ApiDTO
{
    public int dashBoardId { get; set; }
    public int notify_range_change { get; set; }
    public int userRubricId { get; set; }
    public int VisualUnitId { get; set; }
    public int MetaDataId { get; set; }
    /// <summary>
    /// DataType is a string here but a Helper.HLDataType in VisualUnitApiDTO_Target.
    /// </summary>
    public string DataType { get; set; }
    public string AggregateFunction { get; set; }
    public bool emailnotify { get; set; }
    public VisualUnitApiDTO_SaveVUTarget TargetInfo { get; set; }
    public bool isRemoveTarget { get; set; }
    public VisualUnitApiDTO_Rubric() : base()
    {
        DataType = string.Empty;
        AggregateFunction = string.Empty;
    }
}

public class ApiDto_DeleteVUTarget : ApiDTO
{
    public int visualUnitId { get; set; }
    public int metaDataId { get; set; }
    public string aggregateFunction { get; set; }
    public ApiDto_DeleteVUTarget() : base()
    {
        visualUnitId = -1;
        metaDataId = -1;
        aggregateFunction = string.Empty;
    }
}
