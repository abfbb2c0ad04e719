/*
 * Exposes three POST endpoints under API/v3/Proxy to search for users to act as, switch into
 * acting as one, and leave that mode. The first two require the UserModificationAcccess operation,
 * and the exit requires only authentication. Each endpoint reads the caller from the request
 * through ControllerHelper and hands the work to the business layer. It throws
 * FoundationsException when that layer reports failure.
 */
using System.Collections.Generic;
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;
using ValtaTo.PresentationLayer.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using PresentationLayer.APIDTOs;

namespace PresentationLayer.Controllers.API_V3
{
    [ApiController]
    [Route("API/v3/Proxy")]
    public class ProxyController : ControllerBase
    {
        [Route("FilteredUsers_Proxy")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.UserModificationAcccess }, false)]
        public ProxyApiDTO_GetUsers_Proxy GetFilteredUsers_Proxy(ProxyApiDTO_ProxyUsers ProxyRequest)
        {
            ProxyApiDTO_GetUsers_Proxy apiDTO_GetUsers = new ProxyApiDTO_GetUsers_Proxy();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            // A null list counts as failure and throws; an empty list is returned as a normal
            // result.
            List<DTO_ProxyUser> lstProxyUser = UserDashBoardBL.GetFilteredUsers_Proxy(ProxyRequest.searchstring, loggedInUser);
            if (lstProxyUser == null)
            {
                throw new FoundationsException("Failed to proxy ", "");
            }
            apiDTO_GetUsers.proxyUserList = lstProxyUser;
            return apiDTO_GetUsers;
        }

        [Route("SwitchToProxyUser")]
        [HttpPost]
        [RequiresAuthorizationFor(new HLOperation[] { HLOperation.UserModificationAcccess }, false)]
        public PoxyApiDTO_SwitchedToProxyUser SwitchToProxyUser(ProxyApiDTO_ProxyUserId reqProxyUser)
        {
            PoxyApiDTO_SwitchedToProxyUser apidto = new PoxyApiDTO_SwitchedToProxyUser();
            DTO_User loggedInUser = ControllerHelper.GetLoggedInUser(Request);
            // Any proxy already set on the caller is cleared first, and the attempt is audited
            // before UserBL tries to enter, so a failed attempt is still recorded.
            loggedInUser.ClearProxyUser();
            AuditBL.AddAudit(loggedInUser, AuditType.AttemptedEnterProxy, "Attempted to enter proxy mode");
            if (UserBL.EnterProxyUser(loggedInUser, reqProxyUser.userId))
            {
                apidto.SwitchToProxy = true;
            }
            else
            {
                throw new FoundationsException("User cannot be proxied", "Failed to enter proxy mode");
            }

            return apidto;
        }

        [Route("ExitProxyUser")]
        [HttpPost]
        [RequiresAuthentication]
        public HLResponse ExitProxyUser()
        {
            DTO_User proxyUser = ControllerHelper.GetLoggedInUser(Request);
            // Two user objects are read from the request. Proxy mode is checked on the second; the
            // proxy is then cleared through UserBL on the first and directly on the second.
            DTO_User LoggedUserFromRequest = ControllerHelper.GetLoggedInUserFromRequest(Request);
            HLResponse apiResponse = new HLResponse();
            UserBL ub = new UserBL();
            if (LoggedUserFromRequest.IsProxyMode())
            {
                ub.ClearProxy(proxyUser);
                LoggedUserFromRequest.ClearProxyUser();
                apiResponse.statusCode = System.Net.HttpStatusCode.OK;
                return apiResponse;
            }
            else
            {
                throw new FoundationsException("Cannot Exit Proxy mode", "Failed to exit proxy user");
            }
        }
    }
}
