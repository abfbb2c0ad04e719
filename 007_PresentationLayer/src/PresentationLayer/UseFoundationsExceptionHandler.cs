/*
 * Exception filter that picks a user email for logging and passes the exception to AppHandleError
 * unless its suppressEmail flag is set. It then replaces the result: FoundationsExceptions get the
 * ControllerHelperUtils response, and everything else gets a plain 500 message.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.ServiceLayer;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
   
    public class UseFoundationsExceptionHandler : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            DTO_User user = ControllerHelper.GetLoggedInUser(context.HttpContext.Request);
            string userEmail = "No Authenticated User";
            if (user != null)
            {
                // Falls back to ExternalUserEmail when EmailAddress is null or empty.
                userEmail = user.EmailAddress.IsNullOrEmpty() ? user.ExternalUserEmail : user.EmailAddress;
            }

            if (context.Exception is FoundationsException)
            {
                if (!((bool)context.Exception.Data["suppressEmail"]))
                {
                    ErrorHandler.AppHandleError(context.Exception, userEmail);
                }
                context.Result = ControllerHelperUtils.FoundationsExceptionResponse(context.HttpContext.Request, (FoundationsException)context.Exception);
            }
            else
            {
                // Here a missing flag counts as not suppressed, and the 500 body is fixed text
                // with no exception details.
                if (context.Exception.Data["suppressEmail"] == null || !((bool)context.Exception.Data["suppressEmail"]))
                {
                    ErrorHandler.AppHandleError(context.Exception, userEmail);
                }
                context.Result = new ContentResult { Content = "An unexpected error occurred while processing the request.", StatusCode = 500 };
            }
        }

    }
}
