/*
 * Serves user-administration calls under API/v3/Users, with access enforced by the authentication
 * and authorization attributes on each action. GetUsers returns users filtered by a condition, and
 * only the kStatus condition fills the list. InvalidateSession removes a target user's auth
 * tokens. UnlockUserAccount writes an audit entry and then unlocks the account. ResetRelasePopup
 * updates the release popup flag using the caller's id and the auth token from the request header.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using Microsoft.AspNetCore.Mvc;
using System.Net;

namespace ValtaTo.PresentationLayer.Controllers.API.V3;

[ApiController]
[Route("API/v3/Users")]
public class UserV3Controller : ControllerBase
{
    [Route("")]
    [HttpOptions]
    public IActionResult GetUsers1()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(HttpContext);
        return new EmptyResult();
    }

    [Route("")]
    [HttpPost]
    [RequiresAuthentication]
    [RequiresAuthorizationFor(new[] { HLOperation.Account_CanAccess }, true)]
    public List<UserApiDTO_User> GetUsers([FromForm] DataTransferObjects.Conditions condition)
    {
        List<UserApiDTO_User> list = new List<UserApiDTO_User>();

        // The hint text is looked up in Validation_err_message_hints by the exact message string,
        // so the two strings must stay identical.
        if (condition == null)
        {
            throw new FoundationsException("BAD REQUEST.", UserBL.Validation_err_message_hints["BAD REQUEST."]);
        }

        List<DTO_UserTable> allUsers = new List<DTO_UserTable>();
        // Only kStatus is handled. Any other condition type leaves allUsers empty, so the endpoint
        // returns an empty list.
        switch (condition.conditionTypeEnum)
        {
            case APIConditionType.kStatus:
                DTO_User callingUser = ControllerHelper.GetLoggedInUser(Request);
                DTO_User callingUser2 = callingUser;
                DataTransferObjects.Request_GetUsers_UserStatus userRequest = new DataTransferObjects.Request_GetUsers_UserStatus();
                DataTransferObjects.Request_GetUsers_UserStatus request = userRequest;
                // Only the first entry of conditionData is used as the status. An empty list gives
                // FirstOrDefault's default value.
                request.UserStatus = condition.conditionData.FirstOrDefault();
                allUsers = UserBL.GetUsers_UserStatusList(request, callingUser2);
                if (allUsers == null || allUsers.Count < 0)
                {
                    throw new FoundationsException(HttpStatusCode.NotFound," USERS NOT FOUND",
                        UserBL.Validation_err_message_hints[" USERS NOT FOUND"]);
                }
                break;
        }
        // Users with id 0 or 1 are removed from every result, and each remaining row is converted
        // through the UserApiDTO_User constructor.
        list = allUsers.Where((x) => x.Id != 0 && x.Id != 1).Select((x) => new UserApiDTO_User(x)).ToList();

        return list;
    }

    [Route("InvalidateSession")]
    [HttpPost]
    [RequiresAuthentication]
    [AuditThisAPICall]
    [RequiresAuthorizationFor(new[] { HLOperation.Training_CanExecute }, false)]
    public ApiDTO_Bool InvalidateSession([FromForm] ApproveUserApiDTO_User clientDtoRequest)
    {
        ApiDTO_Bool response = new ApiDTO_Bool();
        DTO_User user = ControllerHelper.GetLoggedInUser(base.Request);

        if (clientDtoRequest == null)
        {
            throw new FoundationsException("BAD REQUEST.", UserBL.Validation_err_message_hints["BAD REQUEST."]);
        }

        // The target user comes from the form, and the boolean result of the token deletion is
        // returned directly as Value.
        response.Value = UserBL.DeleteAuthTokensByUserId(clientDtoRequest.userId, user, true);

        return response;
    }


    [Route("UnlockUserAccount")]
    [HttpPost]
    [RequiresAuthentication]
    [RequiresAuthorizationFor(new[] { HLOperation.Training_CanExecute }, false)]
    public ApiDTO_Bool UnlockUserAccount([FromForm] ApproveUserApiDTO_User clientDtoRequest)
    {
        ApiDTO_Bool response = new ApiDTO_Bool();
        DTO_User user = ControllerHelper.GetLoggedInUser(base.Request);

        if (clientDtoRequest == null)
        {
            throw new FoundationsException("BAD REQUEST.", UserBL.Validation_err_message_hints["BAD REQUEST."]);
        }

        DTO_User dtoUser = UserBL.GetUserById(clientDtoRequest.userId, false, false);

        // The audit entry is written before the unlock is attempted, so it is recorded even when
        // UnlockUserAccount returns false.
        AuditBL.AddAudit(user, AuditType.UserTaskUnlockAccount, string.Concat("Unlocked User ", dtoUser.EmailAddress, " from admin task"), null);
        response.Value = UserBL.UnlockUserAccount(dtoUser);

        return response;
    }

    [Route("ResetReleasePopup")]
    [HttpPost]
    [RequiresAuthentication]
    [AuditThisAPICall]
    public HLResponse ResetRelasePopup()
    {
        HLResponse response = new HLResponse();
        DTO_User user = ControllerHelper.GetLoggedInUser(base.Request);
        // The raw auth token from the request header is passed along with the caller's id, and the
        // empty HLResponse is returned regardless of the update's outcome.
        string authToken = ControllerHelperUtils.extractAuthTokenFromHeader(base.Request.HttpContext.Request);

        UserBL.UpdateReleasePopupFlag(user.Id, authToken);

        return response;
    }
}
