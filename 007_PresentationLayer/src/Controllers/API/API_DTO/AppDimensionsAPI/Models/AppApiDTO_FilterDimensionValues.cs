/*
 * Carries search text and sort settings for a dimension's values, with no paging members. It
 * returns the dimension, its fields and its rows as string-keyed dictionaries, with a count.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    /// <summary>
    ///  Does not have RoomDimensionItem
    /// </summary>
    public class AppApiDTO_FilterDimensionValues : ApiDTO
    {
        public string? SearchText { get; set; }
        public string? SortDir { get; set; }
        public string? SortField { get; set; }
        public AppApiDTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }
        public List<Dictionary<string, object>> AppDimensionRows { get; set; }
        public int AppDimensionRowCount { get; set; }

        /// <summary>
        /// Sets SortDir to "asc" and the other strings and collections to empty values;
        /// AppDimensionRowCount is not assigned and keeps 0.
        /// </summary>
        public AppApiDTO_FilterDimensionValues()
        {
            this.SearchText = string.Empty;
            this.SortDir = "asc";
            this.SortField = string.Empty;
            this.AppDimension = new AppApiDTO_AppDimension();
            this.AppDimensionFields = new List<DTO_AppDimensionField>();
            this.AppDimensionRows = new List<Dictionary<string, object>>();
        }

    }
}
