/*
 * Holds a dimension Guid with a page number and page size, starting at an empty Guid, page 1 and
 * size 10.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class values : ApiDTO
    {
        public string Guid { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }

        public values()
        {
            Guid = string.Empty;
            PageNumber = 1;
            PageSize = 10;
        }
    }
}
