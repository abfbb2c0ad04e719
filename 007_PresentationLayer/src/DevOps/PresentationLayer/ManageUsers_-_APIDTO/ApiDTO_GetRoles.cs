/*
 * Returns role records; there is no constructor, so the list stays null until assigned.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetRoles : ApiDTO
    {
        public List<DTO_Role> userRolesData { get; set; }
    }
}
