/*
 * Payload carrying a single status string.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_Status : ApiDTO
    {
        public string status { get; set; }
    }
}
