/*
 * Extension methods on HttpRequest that hand user lookup to ControllerHelperUtils;
 * UseFoundationsExceptionHandler calls GetLoggedInUser and treats a null result as no
 * authenticated user.
 */
using System.Net;
using Microsoft.AspNetCore.Http; 
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using static System.Net.WebRequestMethods;
using ValtaTo;
using ValtaTo.Utilities;
using ValtaTo.ServiceLayer;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    public static class ControllerHelper
    {
        public static DTO_User GetLoggedInUser(this HttpRequest request)
        {
            return ControllerHelperUtils.getUserFromRequest(request);
           
        }

        /// <summary>
        /// Calls a different ControllerHelperUtils method from GetLoggedInUser, so check which
        /// lookup a caller needs before swapping one for the other.
        /// </summary>
        public static DTO_User GetLoggedInUserFromRequest(this HttpRequest request)
        {
            return ControllerHelperUtils.getLoggedInUserFromRequest(request);
        }
    }
}
