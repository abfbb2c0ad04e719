/*
 * User payloads: UserApiDTO_User is built from a DTO_UserTable by copying its id, full name and
 * email, and ApproveUserApiDTO_User carries the ids, flags and comment used to approve a user.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace ValtaTo.PresentationLayer;

public class UserApiDTO_User : ApiDTO
{
    public int id { get; set; }
    public string displayName { get; set; }
    public string emailAddress { get; set; }
    /// <summary>
    /// request must be non-null; a null argument throws NullReferenceException on the first read.
    /// </summary>
    public UserApiDTO_User(DTO_UserTable request) : base()
    {
        id = request.Id;
        displayName = request.FullName;
        emailAddress = request.EmailAddress;
    }
}

public class ApproveUserApiDTO_User : ApiDTO
{
    public int userId { get; set; }
    public int roleId { get; set; }
    public int groupId { get; set; }
    public string nationalProviderID { get; set; }
    public string organizationName { get; set; }
    public bool makePowerUser { get; set; }
    public string comment { get; set; }
    public bool allowDataExport { get; set; }
    public bool allowPatientLookup { get; set; }
    public ApproveUserApiDTO_User() : base()
    {
        userId = -1;
        roleId = -1;
        groupId = -1;
        nationalProviderID = string.Empty;
        organizationName = string.Empty;
        // allowDataExport and allowPatientLookup are not set here, so they keep their false
        // default like makePowerUser.
        makePowerUser = false;
        comment = string.Empty;
    }
}
