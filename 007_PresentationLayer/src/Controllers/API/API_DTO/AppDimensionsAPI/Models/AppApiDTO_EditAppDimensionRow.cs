/*
 * Carries an edit to one dimension row: the dimension's Guid, the row id (-99999 until set) and
 * the row itself as one string.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_EditAppDimensionRow : ApiDTO
    {
        public string AppDimensionGuid { get; set; }
        public int AppDimensionRowId { get; set; }
        public string AppDimensionRow { get; set; }

        public AppApiDTO_EditAppDimensionRow()
        {
            this.AppDimensionGuid = string.Empty;
            this.AppDimensionRowId = -99999;
            this.AppDimensionRow = string.Empty;
        }
    }
}
