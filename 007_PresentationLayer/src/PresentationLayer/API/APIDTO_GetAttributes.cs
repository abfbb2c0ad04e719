/*
 * Response payload carrying a list of role attributes; the list is created empty so callers can
 * add to it without a null check.
 */
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class APIDTO_GetAttributes : ApiDTO
    {
        public List<DTO_RoleAttribute> attributeList { get; set; }

        public APIDTO_GetAttributes()
        {
            attributeList = new List<DTO_RoleAttribute>();
        }
    }
}
