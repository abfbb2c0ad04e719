/*
 * Carries one user in a public field rather than a property; the field is null by default.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetUserData : ApiDTO
    {
        public DTO_User UserObject;

    }
}
