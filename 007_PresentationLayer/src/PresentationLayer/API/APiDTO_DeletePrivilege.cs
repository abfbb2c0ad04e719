/*
 * Payload whose single flag reports whether a privilege was deleted.
 */
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class APiDTO_DeletePrivilege:ApiDTO
    {
        public bool deleteprivilege { get; set; }
    }
}
