/*
 * Bundles one dimension's description, its field list and its rows, each row a dictionary from
 * string key to value, plus a Key string.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    ///  Does not have RoomDimensionItem
    /// </summary>
    public class AppApiDTO_DimensionRow : ApiDTO
    {
        public AppApiDTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }
        public List<Dictionary<string, object>> AppDimensionRowTable { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Creates the three collections empty; Key is not assigned and stays null.
        /// </summary>
        public AppApiDTO_DimensionRow()
        {
            this.AppDimension = new AppApiDTO_AppDimension();
            this.AppDimensionFields = new List<DTO_AppDimensionField>();
            this.AppDimensionRowTable = new List<Dictionary<string, object>>();
        }

    }
}
