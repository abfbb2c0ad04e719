/*
 * A plain user summary with id, names, role and email; there is no constructor, so the strings
 * start null.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDto_ProxyUser : ApiDTO
    {
        public int id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string role { get; set; }
        public string email { get; set; }
    }
}
