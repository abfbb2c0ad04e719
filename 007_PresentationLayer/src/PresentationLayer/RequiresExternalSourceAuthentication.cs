/*
 * Action filter that reads an auth token, a secret key and a customer GUID from request headers
 * and builds an ExternalAuthToken ServiceClient from them, storing nothing in the context.
 */
using ValtaTo.ServiceLayer;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Net;

namespace  ValtaTo.PresentationLayer.ControllerHelpers
{
    public class RequiresExternalSourceAuthentication : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            try
            {
                string authToken = null;
                string authSecretKey = null;
                string custGUID = null;
                authToken = ControllerHelperUtils.extractAuthTokenFromHeader(actionContext.HttpContext.Request);
                authSecretKey = ControllerHelperUtils.extractAuthSecretKeyFromHeader(actionContext.HttpContext.Request);
                custGUID = ControllerHelperUtils.extractCustGUIDFromHeader(actionContext.HttpContext.Request);
                // What matters for the request is whether this step throws; an exception here or
                // from the header reads is replaced in the catch.
                ServiceClient serviceClient = new ServiceClient(Helper.AuthType.ExternalAuthToken, authSecretKey, authToken, custGUID);
                 


            }
            catch (Exception ex)
            {
                
                // Any exception, a FoundationsException included, becomes a 404 authentication
                // error, and the original message is not carried over.
                FoundationsException e = new FoundationsException(HttpStatusCode.NotFound, "Authentication Error", "Please provide token and secrete key ", true);
                throw e;
            }
        }
        

    }
}
