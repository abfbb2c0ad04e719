/*
 * Carries a filter, sort and paging request for one dimension's values. On the way back it carries
 * the dimension, its fields, the matching rows as a DataTable and a row count.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Data;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_FilterAppDimensionValues : ApiDTO
    {
        public string AppDimensionGuid { get; set; }
        public string SearchText { get; set; }
        public string SortDir { get; set; }
        public string SortField { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int AppDimensionRowCount { get; set; }
        public AppApiDTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }
        public DataTable AppDimensionRows { get; set; }

        /// <summary>
        /// Defaults are empty search text and sort field, SortDir "asc", page 1, page size 10 and
        /// empty result holders; AppDimensionRowCount keeps its int default, 0.
        /// </summary>
        public AppApiDTO_FilterAppDimensionValues()
        {
            this.AppDimensionGuid = string.Empty;
            this.SearchText = string.Empty;
            this.SortDir = "asc";
            this.SortField = string.Empty;
            this.PageNumber = 1;
            this.PageSize = 10;
            this.AppDimension = new AppApiDTO_AppDimension();
            this.AppDimensionFields = new List<DTO_AppDimensionField>();
            this.AppDimensionRows = new DataTable();
        }

    }
}
