/*
 * Serves the version 3 user-management HTTP API: role lookup, user-attribute metadata and values,
 * saved attributes, rejecting, editing and deleting users, password changes, a filtered user
 * search and the caller's own locations. Each action builds its response DTO, fetches the
 * signed-in user through ControllerHelper.GetLoggedInUser where it needs one, and hands the work
 * to static business-layer classes such as UserBL, RoleBL and MetaDataBL. Business failures
 * surface as a FoundationsException that carries a hint looked up by the same message text, while
 * calls lacking the EDIT_USER feature raise a plain Exception. The user search passes
 * business-layer rows through BuildUsers to add proxy and location data and then through
 * MapUserInfo to produce the returned users. The class holds no fields, so no state is kept
 * between requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.API.V3
{
    /// <summary>
    /// Every action carries RequiresAuthentication and AuditThisAPICall, and all routes are
    /// relative to API/v3/ManageUsers; EditUserAccount and DeleteUserAccount share the empty route
    /// and are told apart only by the PUT and DELETE verbs.
    /// </summary>
    [ApiController]
    [Route("API/v3/ManageUsers")]

    public class ManageUsersV3Controller : ControllerBase
    {
        #region Role And User Attributes Methods 
        /**
        <summary>This is the API method for the GetRoles.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/GetRoles";
        </code>
        <returns class="ApiDTO_GetRoles">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("GetRoles")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_GetRoles GetRoles()
        {
            ApiDTO_GetRoles getRoles = new ApiDTO_GetRoles();

            List<DTO_Role> roleList = RoleBL.GetAllRoles();
            // A null list is treated as failure and thrown, while an empty but non-null list is
            // returned as an empty userRolesData.
            if (roleList != null)
            {
                getRoles.userRolesData = roleList;

            }
            else
            {
                // The message text doubles as the key into RoleBL.Validation_err_message_hints, so
                // the two strings must stay identical whenever either is edited.
                throw new FoundationsException("Unable to fetch Roles.", RoleBL.Validation_err_message_hints["Unable to fetch Roles."]);
            }

            return getRoles;
        }

        /**
        <summary>This is the API method for the Getting UserAttributes.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/User/Attributes";
        </code>
        <returns class="ApiDTO_GetUserAttributes">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("User/Attributes")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_GetUserAttributes GetUserAttributes([FromForm] ApiDTO_GetUserAttributesReq request)
        {
            ApiDTO_GetUserAttributes Attributes = new ApiDTO_GetUserAttributes();

            DTO_GetMetaDataUserAttributesList response = MetaDataBL.GetMetaDataUserAttributesList();
            // A null result from MetaDataBL is the only failure case here; a non-null result whose
            // MetaDataList is empty is still returned normally.
            if (response != null)
            {
                var CleanedMetaData = response.MetaDataList;

                var AttributesResultCount = new List<int>();

                Attributes.userAttributesFieldList = CleanedMetaData;
                Attributes.userAttributesFieldList_ValueCount = AttributesResultCount;
            }
            else
            {
                throw new FoundationsException("ERROR FETCHING USER ATTRIBUTES", MetaDataBL.Validation_err_message_hints["ERROR FETCHING USER ATTRIBUTES"]);
            }

            return Attributes;
        }

        /**
        <summary>This is the API method for the GetUserAttributesValues.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/User/AttributesValues";
        </code>
        <returns class="ApiDTO_GetUserAttributesValueList">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("User/AttributesValues")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_GetUserAttributesValueList GetUserAttributesValuesList([FromForm] ApiDTO_GetUserAttributesValuesList request)
        {
            ApiDTO_GetUserAttributesValueList GetUserAttributesValueList = new ApiDTO_GetUserAttributesValueList();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            if (request != null)
            {
                string RestrictedUserAttributeFilter = string.Empty;

                // When listid equals the id stored in either the IncludeSecurityMetadata or
                // ExcludeSecurityMetadata app setting, an extra filter is applied; both settings
                // fall back to "73" when absent, so with neither configured a listid of 73 takes
                // this path. Int32.Parse throws a FormatException if a stored setting is not an
                // integer.
                if (request.listid == Int32.Parse(AppSettingBL.GetAppSetting("IncludeSecurityMetadata", "73"))
                    || request.listid == Int32.Parse(AppSettingBL.GetAppSetting("ExcludeSecurityMetadata", "73"))
                )
                {
                    // This text is handed to MetaDataBL.GetValueList as an extra filter for the
                    // two security lists only; for any other listid the filter stays string.Empty.
                    RestrictedUserAttributeFilter = " AND Restricted=0 ";
                }

                List<DTO_MetaDataValue> objValueList = MetaDataBL.GetValueList(request.listid, HLMetaDataValueType.BOTH, request.filtertext, RestrictedUserAttributeFilter);

                // The value list is wrapped together with the requested listid as MetaDataId, so
                // each response names the attribute its values belong to.
                DTO_GetUserAttributesValues result = new DTO_GetUserAttributesValues();
                result.MetaDataId = request.listid;
                result.ValueList = objValueList;

                GetUserAttributesValueList.userAttributesValueList = result;
            }
            else
            {
                // A null request is the only case rejected here; a request with empty filtertext
                // still runs the query.
                throw new FoundationsException("ERROR FETCHING USER ATTRIBUTES VALUES", MetaDataBL.Validation_err_message_hints["ERROR FETCHING USER ATTRIBUTES VALUES"]);
            }

            return GetUserAttributesValueList;
        }

        /**
        <summary>This is the API method for the GetUserSavedAttributes.</summary>
        <code>
        string url = BASE_API_URL + $"v3/ManageUsers/SavedAttributes?UserId={UserId}";
        </code>
        <returns class="ApiDTO_GetUserSavedAttributes">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("SavedAttributes")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_GetUserSavedAttributes GetUserSavedAttributes(int UserId)
        {
            ApiDTO_GetUserSavedAttributes savedAttributes = new ApiDTO_GetUserSavedAttributes();

            // UserId must be positive; zero or a negative id is rejected as BAD REQUEST before the
            // caller is even looked up.
            if (UserId > 0)
            {
                DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
                // Callers may always read their own saved attributes, but reading another user's
                // needs EDIT_USER. Example: signed-in user 7 asking for UserId 7 passes, while
                // asking for UserId 9 without EDIT_USER throws.
                if (UserId != currentUser.Id && !currentUser.IsFeatureAllowed(HLOperation.EDIT_USER))
                {
                    throw new Exception("Critical Error - Unauthorised access - GetUserSavedAttributes");
                }
                // The target is loaded by id rather than taken from the session, and its
                // attributes are read from that loaded record.
                DTO_User user = UserBL.GetUserById(UserId, false);
                savedAttributes.userSavedAttributes = user.GetUserAttributes();
                // providerFullName is always returned as an empty string from this action.
                savedAttributes.providerFullName = "";
            }
            else
            {
                throw new FoundationsException("BAD REQUEST.", UserBL.Validation_err_message_hints["BAD REQUEST."]);
            }

            return savedAttributes;
        }

        #endregion

        #region User Management Methods 

        /**
        <summary>This is the API method for the RejectUserAccount.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/RejectUserAccount";
        </code>
        <returns class="ApiDTO_RejectUserAccount">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("RejectUserAccount")]
        [HttpPut]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_RejectUserAccount RejectUserAccount([FromForm] ApiDTO_RejectUserAccountReq request)
        {
            ApiDTO_RejectUserAccount rejectUserAccount = new ApiDTO_RejectUserAccount();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            if (request != null)
            {
                // The signed-in user is passed to UserBL.RejectUser together with the target id
                // and comment, and its bool result becomes the response Value.
                rejectUserAccount.Value = UserBL.RejectUser(request.userId, request.comment, currentUser);

                // A false result is turned into an exception, so a response that returns normally
                // always has Value true.
                if (rejectUserAccount.Value == false)
                {
                    throw new FoundationsException("Error Rejecting User", UserBL.Validation_err_message_hints["Error Rejecting User"]);
                }
            }
            else
            {
                throw new FoundationsException("USER NOT SELECTED", UserBL.Validation_err_message_hints["USER NOT SELECTED"]);
            }

            return rejectUserAccount;
        }

        /**
        <summary>This is the API method for the Edit USerAccount.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/";
        </code>
        <returns class="ApiDTO_UserAccount">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("")]
        [HttpPut]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_UserAccount EditUserAccount([FromForm] ApiDTO_UserAccountReq request)
        {
            ApiDTO_UserAccount EditUserAccount = new ApiDTO_UserAccount();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            if (request != null)
            {
                // Editing any user, oneself included, requires EDIT_USER; without it the request
                // is refused with a plain Exception instead of a FoundationsException.
                if (currentUser.IsFeatureAllowed(HLOperation.EDIT_USER))
                {
                    DTO_EditUser obj_EditUser = new DTO_EditUser();
                    // Only the DELETED status is carried over from userNewStatus, together with
                    // the comment; any other requested status leaves UserNewStatus at the
                    // DTO_EditUser default and the comment is not copied.
                    if (request.userNewStatus == (int)UserStatus.DELETED)
                    {
                        obj_EditUser.UserNewStatus = UserStatus.DELETED;
                        obj_EditUser.Comment = request.comment;
                    }
                    obj_EditUser.UserId_ToEdit = request.userId;
                    obj_EditUser.RoleId = request.roleId;
                    obj_EditUser.GroupId = request.groupId;
                    obj_EditUser.NationalProviderID = request.nationalProviderID;
                    // The power-user flag is copied only when editing someone else, so a user
                    // editing their own account cannot change it through this call and
                    // MakePowerUser keeps its default.
                    if (obj_EditUser.UserId_ToEdit != currentUser.Id)
                        obj_EditUser.MakePowerUser = request.makePowerUser;
                    obj_EditUser.AllowDataExport = request.allowDataExport;
                    obj_EditUser.AllowPatientLookup = request.allowPatientLookup;
                    obj_EditUser.AllowDataFix = request.allowDataFix;
                    obj_EditUser.AllowUserNote = request.allowUserNote;
                    obj_EditUser.AllowActivePanel = request.allowActivePanel;
                    obj_EditUser.ProviderId = request.providerId;
                    // Each submitted attribute is copied field by field into a new
                    // DTO_UserAttribute and appended to obj_EditUser.Attributes in the request's
                    // order.
                    foreach (var attribute in request.attributes)
                    {
                        DTO_UserAttribute ele = new DTO_UserAttribute();
                        ele.MetaDataId = attribute.metaDataId;
                        ele.KeyValues = attribute.KeyValues;
                        ele.managerAttribute = attribute.managerAttribute;
                        ele.showInUserSettings = attribute.showInUserSettings;
                        obj_EditUser.Attributes.Add(ele);
                    }
                    // UserBL.EditUser receives the fully built edit object plus the acting user;
                    // false maps to the "Error Editing User" hint.
                    bool objStatus = UserBL.EditUser(obj_EditUser, currentUser);

                    if (objStatus == false)
                    {
                        throw new FoundationsException("Error Editing User", UserBL.Validation_err_message_hints["Error Editing User"]);
                    }
                }
                else
                {
                    throw new Exception("Critical Error - Unauthorised access - EditUserAccount");
                }
            }
            else
            {
                // A null request reports the same "Error Editing User" hint as a failed edit, so
                // the client cannot tell the two apart from the message alone.
                throw new FoundationsException("Error Editing User", UserBL.Validation_err_message_hints["Error Editing User"]);
            }

            return EditUserAccount;
        }

        /**
        <summary>This is the API method for the Delete UserAccount.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/";
        </code>
        <returns class="ApiDTO_DeleteUserAccount">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("")]
        [HttpDelete]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_DeleteUserAccount DeleteUserAccount([FromForm] ApiDTO_RejectUserAccountReq request)
        {
            // Deletion reuses ApiDTO_RejectUserAccountReq, reading only its userId and comment.
            ApiDTO_DeleteUserAccount EditUserAccount = new ApiDTO_DeleteUserAccount();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            if (request != null)
            {
                // As with editing, deletion is gated only by EDIT_USER; no separate delete feature
                // is checked here.
                if (currentUser.IsFeatureAllowed(HLOperation.EDIT_USER))
                {
                    bool objStatus = UserBL.DeleteUser(request.userId, request.comment, currentUser);

                    if (objStatus == false)
                    {
                        throw new FoundationsException("Error Deleting User", UserBL.Validation_err_message_hints["Error Deleting User"]);
                    }
                    // Value is set only after DeleteUser reports success, so a normal return
                    // always carries true.
                    EditUserAccount.Value = true;
                }
                else
                {
                    throw new Exception("Critical Error - Unauthorised access - DeleteUserAccount");
                }
            }
            else
            {
                throw new FoundationsException("Error Deleting User", UserBL.Validation_err_message_hints["Error Deleting User"]);
            }

            return EditUserAccount;
        }

        /**
        <summary>This is the API method for the ChangeUserPassword.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/ChangePassword";
        </code>
        <returns class="ApiDTO_ChangeUserPassword">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("ChangePassword")]
        [HttpPut]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_ChangeUserPassword ChangeUserPassword([FromBody] ApiDTO_ChangeUserPasswordReq request)
        {
            // This action and GetUsersByStatus bind their request from the body, whereas the other
            // write actions bind from form fields.
            ApiDTO_ChangeUserPassword ChangeUserPassword = new ApiDTO_ChangeUserPassword();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);
            if (request != null)
            {
                // Changing a password, even one's own, requires EDIT_USER in this action, and the
                // target account is named by emailAddress rather than by a user id.
                if (currentUser.IsFeatureAllowed(HLOperation.EDIT_USER))
                {
                    DTO_ChangeUserPassword changeUserPassword = new DTO_ChangeUserPassword();
                    changeUserPassword.EmailAddress = request.emailAddress;
                    // Each password field is run through UserBL.Decrypt only when it has content;
                    // a null or empty field is stored as "" without calling Decrypt.
                    changeUserPassword.ReenterPassword = Helper.IsNullOrEmpty(request.reenterPassword) ? "" : UserBL.Decrypt(request.reenterPassword);
                    changeUserPassword.Password = Helper.IsNullOrEmpty(request.password) ? "" : UserBL.Decrypt(request.password);
                    changeUserPassword.ForceUserToChangePassword = request.ForceUserToChangePassword;

                    // No comparison of Password and ReenterPassword happens in this action; the
                    // outcome rests entirely on the bool from UserBL.ChangeUserPassword.
                    bool change = UserBL.ChangeUserPassword(changeUserPassword, currentUser);

                    if (change == false)
                    {
                        throw new FoundationsException("RESET PASSWORD FAILED", UserBL.Validation_err_message_hints["RESET PASSWORD FAILED"]);
                    }
                    ChangeUserPassword.Value = true;
                }
                else
                {
                    throw new Exception("Critical Error - Check Security - someone is trying to change password without authorization");
                }
            }
            else
            {
                throw new FoundationsException("INCORRECT PASSWORD DETAILS", UserBL.Validation_err_message_hints["INCORRECT PASSWORD DETAILS"]);
            }

            return ChangeUserPassword;
        }

        /**
        <summary>This is the API method for the GetUsersByStatus.</summary>
        <code>
        string url = BASE_API_URL + "v3/ManageUsers/UsersbyStatus";
        </code>
        <returns class="ApiDTO_GetUsersByStatus">API Response Object</returns>
        <response code="200">If the request succeeds</response>
        <response code="400">If an error occurs processing the request</response>
        */

        [Route("UsersbyStatus")]
        [HttpPost]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_GetUsersByStatus GetUsersByStatus([FromBody] ApiDTO_GetUsersByStatusReq request)
        {
            ApiDTO_GetUsersByStatus GetUsersByStatus = new ApiDTO_GetUsersByStatus();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);

            if (request != null)
            {
                // The five search criteria are copied unchanged into the business-layer query
                // object, with no defaults or validation applied here.
                DTO_GetUsersUserStatus obj_GetUsersUserStatus = new DTO_GetUsersUserStatus();
                obj_GetUsersUserStatus.UserStatus = request.userStatus;
                obj_GetUsersUserStatus.UserRole = request.userRole;
                obj_GetUsersUserStatus.UserSearchField = request.userSearchField;
                obj_GetUsersUserStatus.UserSearch = request.userSearch;
                obj_GetUsersUserStatus.UserLocation = request.userLocation;

                DTO_GetUsers_UserStatus dtoFindUsers = UserBL.GetUsers_UserStatus(obj_GetUsersUserStatus, currentUser);

                List<DTO_User> objListUsers = new List<DTO_User>();

                // If the search yields null or a null Users list, the response returns with
                // usersCount and usersData at their defaults and no error.
                if (dtoFindUsers != null && dtoFindUsers.Users != null)
                {

                    // The count is taken from the full result, so it reports every match even when
                    // the list itself is withheld below.
                    GetUsersByStatus.usersCount = dtoFindUsers.Users.Count();
                    var dtoUsers = new List<DTO_UserTable>();
                    dtoUsers = dtoFindUsers.Users;
                    // BuildUsers sets AllowUserProxy and Location on the same DTO_UserTable
                    // objects, and the list is then put back on dtoFindUsers.Users for mapping.
                    BuildUsers(ref dtoUsers, currentUser);
                    dtoFindUsers.Users = null;
                    dtoFindUsers.Users = dtoUsers;

                    // Users are returned only when there are at most 50 matches, the same cap
                    // BuildUsers uses for enrichment. Example: 30 matches give usersCount 30 and
                    // 30 mapped users, while 120 matches give usersCount 120 and usersData left
                    // unset.
                    if (GetUsersByStatus.usersCount <= 50)
                    {
                        foreach (DTO_UserTable element in dtoFindUsers.Users)
                        {
                            objListUsers.Add(MapUserInfo(element));
                        }
                        GetUsersByStatus.usersData = objListUsers;
                    }
                }
            }
            else
            {
                throw new FoundationsException("BAD REQUEST.", UserBL.Validation_err_message_hints["BAD REQUEST."]);
            }

            return GetUsersByStatus;
        }

        /// <summary>
        /// Converts one search row into a DTO_User, copying columns directly and turning stored
        /// flags, ids and enum values into typed fields; it is public static and uses no controller
        /// state.
        /// </summary>
        public static DTO_User MapUserInfo(DTO_UserTable userInfo)
        {
            DTO_User user = new DTO_User();
            user.Id = userInfo.Id;
            user.EmailAddress = userInfo.EmailAddress;
            user.EmailGuid = userInfo.EmailGuid;
            user.FirstName = userInfo.FirstName;
            user.LastName = userInfo.LastName;
            // One RoleBL.GetRole call is made per row, so mapping N users makes N role lookups,
            // and RoleId is then taken from the resolved role rather than from the row.
            user.PrimaryRole = RoleBL.GetRole(userInfo.RoleId);
            user.RoleId = user.PrimaryRole.Id;
            // Status and user type go through Helper.EnumParse, while DisplayMode is a plain cast,
            // which in C# does not check that the number names a defined enum member.
            user.UserStatusId = Helper.EnumParse<UserStatus>(userInfo.UserStatus, true);
            user.UserTypeNum = Helper.EnumParse<UserType>(userInfo.UserTypeId);
            user.NationalProviderID = userInfo.NationalProviderID;
            user.OrganizationName = userInfo.OrganizationName;
            user.CreatedOn = userInfo.CreatedOn;
            user.ConfirmedOn = userInfo.ConfirmedOn;
            user.ApprovedOn = userInfo.ApprovedOn;
            user.ApprovedComment = userInfo.ApprovedComment;
            user.RejectedOn = userInfo.RejectedOn;
            user.RejectedComment = userInfo.RejectedComment;
            user.DeletedOn = userInfo.DeletedOn;
            user.DeletedComment = userInfo.DeletedComment;
            user.LastUpdatedOn = userInfo.LastUpdatedOn;
            user.LastSignInOn = userInfo.LastSignInOn;
            user.ProviderId = Helper.ConvertToInt32(userInfo.ProviderId);
            user.LastNotificationVisitOn = userInfo.LastNotificationVisitOn;
            user.AllowDataExport = Helper.ConvertToBool(userInfo.AllowDataExport);
            user.AllowPatientLookup = Helper.ConvertToBool(userInfo.AllowPatientLookup);
            user.AllowDataFix = Helper.ConvertToBool(userInfo.AllowDataFix);
            user.AllowUserNote = Helper.ConvertToBool(userInfo.AllowUserNote);
            user.AllowActivePanel = Helper.ConvertToBool(userInfo.AllowActivePanel);
            user.DomainSlashUserid = userInfo.DomainSlashUserid;
            user.ExternalUserEmail = userInfo.ExternalUserEmail;
            user.ExternalUserId = userInfo.ExternalUserId;
            user.secId = userInfo.secId;
            user.samAccountName = userInfo.samAccountName;
            user.ForceUserToChangePassword = userInfo.ForceUserToChangePassword;
            user.DisplayMode = (DisplayMode)userInfo.DisplayMode;
            // userprefs is set to null on every mapped user.
            user.userprefs = null;
            user.Location = userInfo.Location;
            // AllowUserProxy and Location hold what BuildUsers wrote onto the row, so they carry
            // those values only for rows that went through it.
            user.AllowUserProxy = userInfo.AllowUserProxy;
            user.LockedTime = userInfo.LockedTime;
            return user;
        }

        /// <summary>
        /// Enriches search rows in place: it marks which users appear in the signed-in user's proxy
        /// list and fills a space-joined location text from the LocationMetadata attribute. Rows
        /// are changed only when the list holds between 1 and 50 entries, matching the cap
        /// GetUsersByStatus applies before returning users.
        /// </summary>
        private static void BuildUsers(ref List<DTO_UserTable> users, DTO_User currentUser)
        {
            // The proxy list is fetched with an empty filter before the size check, so this call
            // is made for every list size.
            List<DTO_ProxyUser> proxyUsers = UserDashBoardBL.GetFilteredUsers_Proxy(string.Empty, currentUser);
            if (users.Count > 0 && users.Count <= 50)
            {
                // The setting value is cast to int and defaults to "-1" when LocationMetadata is
                // not configured.
                int locationMetadataId = (int)AppSettingBL.GetAppSettingValue("LocationMetadata", "-1");
                var appSettingsFilterList = proxyUsers?.Select(x => x.id) ?? Enumerable.Empty<int>();
                // A null proxy list becomes an empty set, duplicate ids collapse into one entry,
                // and each Contains check runs in constant time. Example: proxy ids {4, 9} give
                // row 4 AllowUserProxy true and row 5 false.
                var idSet = new HashSet<int>(appSettingsFilterList);
                foreach (DTO_UserTable element in users)
                {
                    element.AllowUserProxy = idSet.Contains(element.Id);
                    // One attribute lookup is made per user row, keyed by that user's id and the
                    // location metadata id.
                    var displayTextList = BusinessLayer.UserBL.GetAttributeValuesForMetadataId(element.Id, locationMetadataId);
                    if (displayTextList != null && displayTextList.Count > 0)
                    {
                        // Display texts are joined with single spaces, so "North" and "East"
                        // become "North East"; a user with no values gets "-" from the else
                        // branch.
                        element.Location = string.Join(" ", displayTextList.Select(filterValue => filterValue.DisplayText));
                    }
                    else
                    {
                        element.Location = "-";
                    }
                }
            }
        }

        /// <summary>
        /// Lists the signed-in user's locations from their own attributes under the
        /// LocationMetadata id, and reports the outcome as a PASS or FAIL message rather than by
        /// throwing.
        /// </summary>
        [Route("GetLocations")]
        [HttpGet]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public ApiDTO_GetLocations GetLocations()
        {
            var result = new ApiDTO_GetLocations();
            DTO_User currentUser = ControllerHelper.GetLoggedInUser(Request);

            if (currentUser != null)
            {
                int locationMetadataId = (int)AppSettingBL.GetAppSettingValue("LocationMetadata", "-1");
                var attributes = currentUser.GetUserAttributes() ?? new List<DTO_UserAttribute>();
                // Only the first attribute with the location metadata id is used; if none matches,
                // locationList is null, locationInfo stays empty and the PASS message is still
                // added.
                var locationList = attributes
                            .Where(x => x.MetaDataId == locationMetadataId)
                            .Select(x => x.displaytextandkeyset)
                            .FirstOrDefault();

                if (locationList != null)
                {
                    foreach (DTO_FilterValue val in locationList)
                    {
                        DTO_Location locationObj = new DTO_Location();
                        // KeyValue is parsed as an int id: "12" gives 12, while a null or
                        // non-numeric key such as "A1" gives 0.
                        locationObj.id = int.TryParse(val?.KeyValue, out var id) ? id : 0;
                        locationObj.location = val.DisplayText;
                        result.locationInfo.Add(locationObj);
                    }
                }

                result.MessageResults.Add(
                        new MessageResult(
                            MessageResultFieldTypes.GENERAL.ToString(),
                            "User locations fetched Successfully",
                            Status.PASS,
                            ""
                        )
                    );
            }
            else
            {
                // A missing signed-in user is reported as a FAIL message inside a normal response,
                // leaving locationInfo empty.
                result.MessageResults.Add(
                        new MessageResult(
                            MessageResultFieldTypes.GENERAL.ToString(),
                            "Failed to get user locations",
                            Status.FAIL,
                            ""
                        )
                    );
            }

            return result;
        }
        #endregion
    }
}
