/*
 * The request is keyed by UserId, which defaults to -1. The response holds the user's saved
 * attributes, a provider id and a full name, defaulting to an empty list, -1 and an empty string.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetUserSavedAttributesReq : ApiDTO
    {
        public int UserId { get; set; }

        public ApiDTO_GetUserSavedAttributesReq()
        {
            UserId = -1;
        }
    }
    public class ApiDTO_GetUserSavedAttributes : ApiDTO
    {
        public List<DTO_UserAttribute> userSavedAttributes { get; set; }

        public int  providerId { get; set; }

        public string providerFullName { get; set; }

        public ApiDTO_GetUserSavedAttributes()
        {
            userSavedAttributes = new List<DTO_UserAttribute>();
            providerId = -1;
            providerFullName = string.Empty;
        }
    }
}
