/*
 * Dimension and drill-through payloads. ApiDTO_Dimension can only be built by copying a
 * DTO_Dimension field for field. The drill-through request and the app-dimension row request
 * instead start from fixed defaults, and the drill-through response adds nothing to ApiDTO.
 */
namespace ValtaTo.PresentationLayer
{
    using ValtaTo.DataTransferObjects;
    using CommonPlatform;

    public class ApiDTO_Dimension : ApiDTO
    {
        public int KeyValue { get; set; }
        
        public string FriendlyName { get; set; }
        
        public string ETLMatchValue { get; set; }

        public int ETLOutputKey { get; set; }

        public bool Available { get; set; }

        public bool IsCerner { get; set; }

        public string CernerSitePrefix { get; set; }

        /// <summary>
        /// This is the only constructor, so creating one needs a DTO_Dimension, and that argument
        /// must not be null.
        /// </summary>
        public ApiDTO_Dimension(DTO_Dimension dtoDimension)
        {
            KeyValue = dtoDimension.KeyValue;
            ETLMatchValue = dtoDimension.ETLMatchValue;
            FriendlyName = dtoDimension.FriendlyName;
            CernerSitePrefix = dtoDimension.CernerSitePrefix;
            IsCerner = dtoDimension.IsCerner;
            Available = dtoDimension.Available;
            ETLOutputKey = dtoDimension.ETLOutputKey;
        }
    }

    public class ApiDTO_SetDrillThruSetDefaultForMeasure : ApiDTO
    {
        public int visualUnitId { get; set; }

        public DrillThruDP drillThruDP { get; set; }

        public int drillThruSetId { get; set; }

        public int oldDrillThruSetId { get; set; }
        /// <summary>
        /// The two set ids start at -1 with a new DrillThruDP; oldDrillThruSetId is not set and
        /// stays 0.
        /// </summary>
        public ApiDTO_SetDrillThruSetDefaultForMeasure()
        {
            visualUnitId = -1;
            drillThruDP = new DrillThruDP();
            drillThruSetId = -1;
        }
    }

    public class ApiDTO_ResponseSetDrillThruSetDefaultForMeasure : ApiDTO
    {
        
    }

    /// <summary>
    /// Does not derive from ApiDTO, so it carries none of the shared members.
    /// </summary>
    public class ApiDTO_GetAppDimensionRow
    {
        /// <summary>
        /// The setter turns null into empty text, but writes made straight to the public
        /// _AppDimensionGuid field skip that check.
        /// </summary>
        public string AppDimensionGuid { get { return _AppDimensionGuid; }  set { _AppDimensionGuid = value ?? ""; } }
        public int AppDimensionRowId { get; set; }
        public string _AppDimensionGuid = "";
        public ApiDTO_GetAppDimensionRow()
        {
            this.AppDimensionGuid = string.Empty;
            this.AppDimensionRowId = -99999;
        }
    }
}
