/*
 * An empty request type paired with a response that holds group data; the constructor creates the
 * list empty, not null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetGroupsReq : ApiDTO
    {

    }
    public class ApiDTO_GetGroups : ApiDTO
    {
        public List<DTO_Groups> userGroupsData { get; set; }

        public ApiDTO_GetGroups()
        {
            userGroupsData = new List<DTO_Groups>();
        }
    }
}
