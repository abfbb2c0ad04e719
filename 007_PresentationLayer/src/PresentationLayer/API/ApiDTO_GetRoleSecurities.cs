/*
 * Two responses that each wrap a DTO_Role under the same roleSecurities name.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetRoleSecurities : ApiDTO
    {
        public DTO_Role roleSecurities { get; set; }
    }


    public class ApiDTO_GetRoleAttributes : ApiDTO
    {
        public DTO_Role roleSecurities { get; set; }
    }
}
