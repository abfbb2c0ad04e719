/*
 * Wraps an untyped data payload in an ApiDTO response object.
 */
using ValtaTo.CommonPlatform;

namespace PresentationLayer.APIDTOs
{
    public class LoggingApiDTO_LoggingConfig : ApiDTO
    {
        public object data { get; set; }
    }
}
