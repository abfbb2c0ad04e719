/*
 * Response carrying a list of user records for a user-status query.
 */
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.BusinessLayer
{
    public class Response_GetUsers_UserStatus : ServiceResponse
    {
        public List<DTO_User> Users { get; set; }
    }
}
