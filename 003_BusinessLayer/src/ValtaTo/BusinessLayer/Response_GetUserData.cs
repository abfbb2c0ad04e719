/*
 * Response carrying a single user record for a user-data lookup.
 */
using ValtaTo.DataTransferObjects;

namespace ValtaTo.BusinessLayer
{
    public class Response_GetUserData : ServiceResponse
    {
        public DTO_User UserObject;
    }
}
