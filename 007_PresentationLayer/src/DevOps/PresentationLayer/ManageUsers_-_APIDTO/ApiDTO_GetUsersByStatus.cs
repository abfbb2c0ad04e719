/*
 * A user search request with status, role, search field, search text and location, and a response
 * with a count, a table string and a list of users. The request status defaults to
 * UserStatus.Active as text and the role and search fields to empty strings, while userLocation
 * stays null.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_GetUsersByStatusReq : ApiDTO
    {
        public string userStatus { get; set; }
        public string userRole { get; set; }

        public string userSearchField { get; set; }
        public string userSearch { get; set; }

        public string userLocation { get; set; }


        public ApiDTO_GetUsersByStatusReq()
        {
            userStatus = UserStatus.Active.ToString();
            userRole = "";
            userSearchField = "";
            userSearch = "";
        }
    }

    public class ApiDTO_GetUsersByStatus : ApiDTO
    {
        public int usersCount { get; set; }
        public string usersTableData { get; set; }
        public List<DTO_User> usersData { get; set; }

        public ApiDTO_GetUsersByStatus()
        {
            usersCount = 0;
            usersTableData = string.Empty;
            usersData = new List<DTO_User>();
        }
    }
}
