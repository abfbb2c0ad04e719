/*
 * Security-role payload with no members beyond the ApiDTO base.
 */
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class APiDTO_AddSecurityRole:ApiDTO
    {
    }
}
