/*
 * Two requests that each name a role by id, one for its security and one for its dashboards.
 */
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetRoleSecurity : ApiDTO
    {
        public int roleId { get; set; }
    }

    public class ApiDTO_GetRoleDashBoard : ApiDTO
    {
        public int roleId { get; set; }
    }
}
