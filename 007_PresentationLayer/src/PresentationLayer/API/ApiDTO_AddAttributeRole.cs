/*
 * Payload whose single flag reports the add-attribute-to-role result.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_AddAttributeRole : ApiDTO
     {
        public bool AddAttributeRole { get; set; }
    }
}
