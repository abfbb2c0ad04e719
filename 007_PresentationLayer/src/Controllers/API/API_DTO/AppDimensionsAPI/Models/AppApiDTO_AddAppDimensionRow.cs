/*
 * Reports the result of adding a dimension row: NewRowId starts at -99999 until set, alongside a
 * status text.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_AddAppDimensionRow : ApiDTO
    {
        public int NewRowId { get; set; }
        public string? status { get; set; }

        public AppApiDTO_AddAppDimensionRow()
        {
            this.NewRowId = -99999;
        }
    }
}
