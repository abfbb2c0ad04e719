/*
 * Action filter that builds a ServiceClient from the request's user token. It stores the current
 * user and the logged-on user in HttpContext.Items, and RequiresAuthorizationFor reads
 * "HLUserContext" from there. Failures become FoundationsExceptions: session expiry as 401, other
 * FoundationsExceptions rethrown, and anything else a 404 authentication error flagged so
 * UseFoundationsExceptionHandler skips AppHandleError.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.ServiceLayer;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Net;

namespace  ValtaTo.PresentationLayer.ControllerHelpers
{
    public class RequiresAuthentication : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            try
            {
                var serviceClient = getServiceClientFromRequest(actionContext);


                //Those we'll save in the action context here
                actionContext.HttpContext.Items["HLUserContext"] = serviceClient.currentuser();

                //This is the authenticated user
                actionContext.HttpContext.Items["LoggedOnUser"] = serviceClient.LoggedOnUser();


            }
            catch (Exception e)
            {
                // This test comes first, so even a FoundationsException whose message starts with
                // "Session Expired for" becomes a 401 carrying that message.
                if (!e.Message.StartsWith("Session Expired for"))
                {
                    if(e is FoundationsException)
                    {
                        throw e;
                    }
                    FoundationsException fe = new FoundationsException(HttpStatusCode.NotFound, "Authentication Error", "Please login to Foundations to continue...", true);
                    // UseFoundationsExceptionHandler reads this flag and skips AppHandleError when
                    // it is true.
                    fe.Data["suppressEmail"] = true;
                    throw fe;
                }
                var ex = new FoundationsException(HttpStatusCode.Unauthorized, e.Message, "Please login to Foundations to continue...", true);
                throw ex;
            }
        }

        public ServiceClient getServiceClientFromRequest(ActionExecutingContext actionContext) 
        {
            // The header token wins; the hl-user-token cookie is read only when the header gives
            // null or empty, and both paths use ByUserToken.
            Helper.AuthType mehod = Helper.AuthType.None;
            string token = null;
            token = ControllerHelperUtils.extractAuthTokenFromHeader(actionContext.HttpContext.Request);

            if (!string.IsNullOrEmpty(token))
            {
                mehod = Helper.AuthType.ByUserToken;
            }
            else
            {
                token = actionContext.HttpContext.Request.Cookies["hl-user-token"];
                mehod = Helper.AuthType.ByUserToken;
                // Only null is rejected, so an empty cookie value still reaches ServiceClient.
                if(token == null)
                {
                    throw new FoundationsException(HttpStatusCode.Unauthorized, "Invalid Token", "Please check if you are supplying valid hl-user-token", true);
                }
            }

            var serviceClient = new ServiceClient(mehod, token);
            return serviceClient;

        }

    }
}
