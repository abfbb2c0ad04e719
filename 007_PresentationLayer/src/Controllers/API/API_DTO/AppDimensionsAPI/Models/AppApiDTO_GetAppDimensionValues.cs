/*
 * Asks for one page of a dimension's values by Guid and returns the dimension, its fields and the
 * rows as a DataTable.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Data;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_GetAppDimensionValues : ApiDTO
    {
        public string Guid { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// Nullable, unlike the count on the filter classes, but the constructor sets it to 0, so
        /// it is null only if a caller clears it.
        /// </summary>
        public int? AppDimensionRowCount { get; set; }
        public AppApiDTO_AppDimension AppDimension { get; set; }
        public List<DTO_AppDimensionField> AppDimensionFields { get; set; }
        public DataTable AppDimensionRows { get; set; }

        public AppApiDTO_GetAppDimensionValues()
        {
            this.AppDimension = new AppApiDTO_AppDimension();
            this.AppDimensionFields = new List<DTO_AppDimensionField>();
            this.AppDimensionRows = new DataTable();
            AppDimensionRowCount = 0;
            Guid = string.Empty;
            PageNumber = 1;
            PageSize = 10;
            AppDimensionRowCount = 0;
        }

    }
}
