/*
 * Holds a culture name and an ISO currency code as text; both start null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer
{
    public class AppApiDTO_CultureInfo : ApiDTO
    {
        public string? cultureName { get; set; }
        public string? isoCurrencyCode { get; set; }
        public AppApiDTO_CultureInfo()
        {
        }
    }
}
