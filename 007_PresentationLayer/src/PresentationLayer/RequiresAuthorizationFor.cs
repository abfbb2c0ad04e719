/*
 * Action filter that lets an action run only when the user in HttpContext.Items["HLUserContext"]
 * is allowed at least one of the listed operations. If no user is stored yet, it authenticates on
 * the spot. Every failure, authentication errors included, is caught here and becomes a 403
 * HLResponse set as the action result, so the action does not run and the exception filter is not
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using ValtaTo.ServiceLayer;


namespace  ValtaTo.PresentationLayer.ControllerHelpers
{
	public class RequiresAuthorizationFor : ActionFilterAttribute
	{
		public const string ERR_ACCESS_DENIED = "Access Denied";

		List<Helper.HLOperation> privilegeLists { get; set; }
		bool allowPassThruForCustomerAdmin { get; set; }

		public RequiresAuthorizationFor(Helper.HLOperation privilege, bool allowPassThruForCustomerAdmin = false) : this(new[] { privilege }, allowPassThruForCustomerAdmin) { }

		public RequiresAuthorizationFor(Helper.HLOperation[] param_privilegeLists, bool allowPassThruForCustomerAdmin = false)
		{
			privilegeLists = param_privilegeLists.ToList();
			this.allowPassThruForCustomerAdmin = allowPassThruForCustomerAdmin;
		}

		public override void OnActionExecuting(ActionExecutingContext actionContext)
		{
			try
			{
				object user = new object();
				// If RequiresAuthentication has not already run, it runs here against the same
				// context so that its stored user can be read back.
				if (!actionContext.HttpContext.Items.TryGetValue("HLUserContext", out user))
				{
					//try authenticting user if not authenticated at the beginning of the call
					RequiresAuthentication auth = new RequiresAuthentication();
					auth.OnActionExecuting(actionContext);
					if (!actionContext.HttpContext.Items.TryGetValue("HLUserContext", out user))
					{
						throw new SecurityException("HLUserContext is empty. No user can be created based on Session Info.");
					}


				}
				var MyUser = (DTO_User)user;
				bool isAllowed = false;
				// One allowed operation is enough; an empty list leaves isAllowed false and denies
				// access.
				foreach(Helper.HLOperation operation in privilegeLists)
				{
					isAllowed = isAllowed || ((DTO_User)user).IsFeatureAllowed(operation);
					if (isAllowed) break;
				}

				if (!isAllowed)
				{
					ErrorHandler.SendCriticalEmail("Insufficient Privileges for user: " + MyUser.EmailAddress,
						String.Format("{0} tried to access operation, that requires security privilege for: {1}", MyUser.EmailAddress, String.Join(",", privilegeLists.ToArray())));
					// Thrown into the catch below, which logs it and writes the 403 result.
					throw new FoundationsException(System.Net.HttpStatusCode.Forbidden, ERR_ACCESS_DENIED, "You do not sufficient privileges to access this resource, please contact Foundations Admin.", false);
				}


			}
			catch (FoundationsException e)
			{
				string status = "Insufficient Privilege";
				// A session expiry is not logged and is reported as "Session Expired". For
				// example, the 401 that RequiresAuthentication raises on an expired session ends
				// here as a 403 with that status.
				if (!e.Message.StartsWith("Session Expired for"))
				{
					ErrorHandler.AppHandleError(e, String.Format("Access violation in Authorization api while accessing: {0}\r\n{1}", actionContext.HttpContext.Request.GetDisplayUrl(), e.Message));
				}
				else
				{
					status = "Session Expired";
				}

				HLResponse resp = new HLResponse() { statusCode = HttpStatusCode.Forbidden, statusMessage = status };
				actionContext.Result = new ObjectResult(resp)
				{
					StatusCode = 403
				};
			}
			catch (Exception e)
			{
				// Same handling for errors that are not FoundationsExceptions, such as the
				// SecurityException above or a failed cast of the stored user.
				string status = "Insufficient Privilege";
				if (!e.Message.StartsWith("Session Expired for"))
				{
					ErrorHandler.AppHandleError(e, String.Format("Access violation in Authorization api while accessing: {0}\r\n{1}", actionContext.HttpContext.Request.GetDisplayUrl(), e.Message));
				}
				else
				{
					status = "Session Expired";
				}

				HLResponse resp = new HLResponse() { statusCode = HttpStatusCode.Forbidden, statusMessage = status };
				actionContext.Result = new ObjectResult(resp)
				{
					StatusCode = 403
				};
			}
			

		}
	}
}
