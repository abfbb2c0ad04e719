/*
 * Wraps MVC object results for URLs containing "/api/v3/" in an HLResponse envelope, and supplies
 * an action filter that times each action and turns unhandled exceptions into HLResponse error
 * results. The nested PreProcessAPIRequests filter records the start time and client IP before an
 * action, then logs the elapsed time or converts the exception afterwards. For each ObjectResult
 * with status 200, 201 or 204, ExecuteAsync skips OPTIONS requests and, on v3 URLs, checks that
 * the value is ApiDTO-based (except on sign-in URLs). It then wraps the value with ProcessObject,
 * which calls each DTO's static CreateLinks by reflection and picks a body status code from the
 * HTTP method and any MessageResults.
 */
using System.Collections;
using System.Net;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using static ValtaTo.Utilities.Helper;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Reflection;
using System;
using System.Linq;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    internal class FoundationsHLResponseWrapperExecutor : ObjectResultExecutor
    {
        internal class PreProcessAPIRequests : IActionFilter
        {
            /// <summary>
            /// Start time set in OnActionExecuting and read in OnActionExecuted, so the elapsed
            /// time is only meaningful when the same filter instance handles both calls for a
            /// request.
            /// </summary>
            private DateTime APITHreadTimer;

            public void OnActionExecuted(ActionExecutedContext context)
            {
                //Write end time
                DTO_User user1 = ControllerHelper.GetLoggedInUser(context.HttpContext.Request);
                // Requests with no logged-in user are logged under the placeholder name
                // "NullUser".
                string userName = user1 is null ? "NullUser" : user1.FullName;
                TimeSpan timeTaken = DateTime.Now.Subtract(APITHreadTimer);
                string logMessage = "API-" + context.ActionDescriptor.DisplayName + ":TimeTaken-" + timeTaken.ToString() + ":URL-" + Convert.ToString(context.HttpContext.Request.GetDisplayUrl()) + " for User: " + userName;

                if (context.Exception != null && !context.ExceptionHandled)
                {
                    // Only these two exact exception messages give 401; every other unhandled
                    // exception becomes 400, e.g. "AuthToken Expired" gives 401 and "Object
                    // reference not set" gives 400.
                    HttpStatusCode statusCode = (HttpStatusCode)(context.Exception.Message == "Invalid Token" || context.Exception.Message == "AuthToken Expired" ? 401 : 400);
                    HLResponse hLResponse = new HLResponse
                    {
                        statusCode = statusCode,
                        statusMessage = context.Exception.Message
                    };
                    // The HTTP status code is set to match the one inside the envelope, so clients
                    // see the same code in both places.
                    context.Result = new ObjectResult(hLResponse)
                    {
                        StatusCode = (int)statusCode
                    };
                    // Indicate that the exception has been handled
                    context.ExceptionHandled = true;
                    // The error log records the stack trace in place of the timing and URL message
                    // built above.
                    logMessage = context.Exception.StackTrace;
                    TracerHelper.Error(logMessage, userName);
                }
                else
                {
                    TracerHelper.Info(logMessage);
                }
            }

            public void OnActionExecuting(ActionExecutingContext context)
            {
                // Stores the connection's remote IP in GlobalThreadStaticHandler before the action
                // runs, so code called during the action can read it.
                GlobalThreadStaticHandler.RemoteClientIpAddress = context.HttpContext.Connection.RemoteIpAddress;
                APITHreadTimer = DateTime.Now;
            }
        }

        /// <summary>
        /// Error code carried by the FoundationsException thrown when a v3 response holds no
        /// ApiDTO.
        /// </summary>
        public const string INVALID_V3_API_OBJECT = "INVALID V3 API OBJECT";

        /// <summary>
        /// Passes the MVC output services straight to the base executor; Program registers this
        /// class as a singleton replacing the default ObjectResult executor.
        /// </summary>
        public FoundationsHLResponseWrapperExecutor(OutputFormatterSelector formatterSelector, IHttpResponseStreamWriterFactory writerFactory, ILoggerFactory loggerFactory, IOptions<MvcOptions> mvcOptions)
            : base(formatterSelector, writerFactory, loggerFactory, mvcOptions)
        {

        }

        public override Task ExecuteAsync(ActionContext context, ObjectResult result)
        {
            HLResponse hlResponse = new HLResponse();
            hlResponse.data = result.Value;
            // True only for status 200, 201 or 204, e.g. 200 gives !(false) = true, while 404
            // gives !(true && true) = false, so error results pass through unwrapped.
            if (!(context.HttpContext.Response.StatusCode != (int)HttpStatusCode.OK && context.HttpContext.Response.StatusCode != (int)HttpStatusCode.Created) || context.HttpContext.Response.StatusCode == ((int)HttpStatusCode.NoContent))
            {
                // CORS preflight requests (OPTIONS) are never checked or wrapped.
                if (context.HttpContext.Request.Method != HttpMethod.Options.ToString())
                {
                    if (isV3API(context.HttpContext.Request.GetDisplayUrl()))
                    {
                        // Sign-in URLs skip the ApiDTO type check so they can return other values.
                        if (!isV3SignInAPI(context.HttpContext.Request.GetDisplayUrl()))
                        {
                            EnforceV3Response(result);
                        }
                        if (ResponseNeedsWrapping(context.HttpContext.Request.GetDisplayUrl(), result))
                        {
                            result.Value = ProcessObject(context, result);
                        }
                    }
                }
            }

            // The base executor formats result.Value, which by now may be the HLResponse envelope;
            // the HTTP status code itself is not changed here.
            return base.ExecuteAsync(context, result);
        }

        private bool ResponseNeedsWrapping(string uri, ObjectResult result)
        {
            try
            {
                // A null Value makes GetType throw, so the catch returns true and a null result is
                // still wrapped.
                return isV3API(uri) && result.Value.GetType() != typeof(HLResponse);
            }
            catch (Exception ex)
            {
                TracerHelper.Info(ex.Message);
                return true;
            }
        }

        private bool isV3API(string url)
        {
            // Case-insensitive substring match on the full display URL, query string included.
            return url.ToLower().Contains("/api/v3/");
        }

        private bool isV3SignInAPI(string url)
        {
            return url.ToLower().Contains("/signin");
        }

        private void EnforceV3Response(ObjectResult response)
        {
            // IsSubclassOf is false for ApiDTO itself, so only derived types or an existing
            // HLResponse pass this check.
            bool isValidSetOfApiDTOsInResult = response.Value != null &&
                (response.Value.GetType().IsSubclassOf(typeof(ApiDTO)) || response.Value.GetType() == typeof(HLResponse));
            if(!isValidSetOfApiDTOsInResult)
            {
                object val = response.Value;
                ICollection valAsCollection = val as ICollection;
                // A null value or any non-collection object that is not a DTO is rejected.
                if(valAsCollection == null)
                {
                    throw new FoundationsException(INVALID_V3_API_OBJECT, "Response of V3 API must be derived from (or list of) ApiDTO", false);
                }
                else if(valAsCollection.Count > 0 && valAsCollection.OfType<ApiDTO>().Count() == 0)
                {
                    throw new FoundationsException(INVALID_V3_API_OBJECT, "Response of V3 API must be derived from (or list of) ApiDTO", false);
                }
            }
        }

        private HLResponse ProcessObject(ActionContext context, ObjectResult result)
        {
            object resultValue = result.Value;
            object resultType = resultValue;
            // Only sequences of reference types match IEnumerable<object>; for them the first
            // element, not the list, is searched for a MessageResults property.
            IEnumerable<object> resultEnumerable = resultValue as IEnumerable<object>;
            if (resultEnumerable != null && resultEnumerable.Any())
            {
                resultType = resultEnumerable.FirstOrDefault();
            }
            // Reads MessageResults by reflection from the chosen object; types without that
            // property give null and leave the status as set by the method.
            object messageResults = resultType != null && resultType.GetType().GetProperty("MessageResults") != null ? resultType.GetType().GetProperty("MessageResults").GetValue(resultType, null) : null;
            ICollection resultEnum = resultValue as ICollection;
            if (resultEnum != null)
            {
                // Each ApiDTO-derived element gets its links built before the list is placed in
                // the envelope.
                foreach (object res in resultEnum)
                {
                    if (res.GetType().IsSubclassOf(typeof(ApiDTO)))
                    {
                        CreateLinks(res, res.GetType());
                    }
                }
            }
            else if (result.Value != null && result.Value.GetType().IsSubclassOf(typeof(ApiDTO)))
            {
                CreateLinks(resultValue, resultValue.GetType());
            }
            var response = context.HttpContext.Response;
            var request = context.HttpContext.Request;

            HLResponse resBody = new HLResponse();
            // POST gives 201, and PUT and DELETE give 204; other methods keep HLResponse's default
            // statusCode.
            switch (request.Method)
            {

                case "POST":
                    resBody.statusCode = HttpStatusCode.Created;
                    break;
                case "PUT":
                case "DELETE":
                    resBody.statusCode = HttpStatusCode.NoContent;
                    break;
            }
            if (messageResults != null)
            {
                // Every entry is checked, so when both Fail and Unauthorized occur, the last
                // matching entry sets the code and message.
                foreach (MessageResult dt in (messageResults as IEnumerable))
                {
                    switch (dt.HelpMessage)
                    {
                        case Status.Fail:
                            resBody.statusCode = HttpStatusCode.BadRequest;
                            resBody.statusMessage = Status.Fail.ToString();
                            break;
                        case Status.Unauthorized:
                            resBody.statusCode = HttpStatusCode.Forbidden;
                            resBody.statusMessage = Status.Unauthorized.ToString();
                            break;
                    }
                }
            }
            if (isV3SignInAPI(context.HttpContext.Request.GetDisplayUrl()))
            {
                // A sign-in call that returns a non-DTO value tells the user to refresh the login
                // page.
                if (result.Value != null && !result.Value.GetType().IsSubclassOf(typeof(ApiDTO)))
                    resBody.statusMessage = "Please refresh the login page (F5 key on your keyboard or browser refresh button)";
            }
            resBody.data = result.Value;
            return resBody;
        }

        private void CreateLinks(object obj, Type objectType)
        {
            // GetMethod looks up a public method named CreateLinks; Invoke with a null target
            // requires it to be static and to take the object as its only argument.
            MethodInfo theMethod = objectType.GetMethod("CreateLinks");
            if (theMethod != null)
            {
                object[] theMethodArgs = { obj };
                theMethod.Invoke(null, theMethodArgs);
            }
        }
    }
}
