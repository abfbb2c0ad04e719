/*
 * Boolean result type that only calls the base constructor and adds no members.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_DeleteUserAccount : ApiDTO_Bool
    {
        public ApiDTO_DeleteUserAccount() : base() { }
    }
}
