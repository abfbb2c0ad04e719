using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.Filters;

using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Cors;

namespace ValtaTo.PresentationLayer.ControllerHelpers
{
    /// <summary>
    ///     This class captures the API call to the audit logs with user and timing info.
    /// </summary>
    public class AuditThisAPICall : ActionFilterAttribute
    {
        /// <summary>
        ///     Time when request begins. 
        /// </summary>
        private DateTime timeExecutingString;

        /// <summary>
        ///     To track any message from caller. 
        ///     If this is filled up then system will use this as message to log.
        ///     Otherwise, this will select message automatically based on request.
        /// </summary>
        private string auditMessageString = "";

        /// <summary>
        ///     Additional (extended) audit type.
        /// </summary>
        private AuditType additionalAuditType = CommonPlatform.AuditType.NONE;

        /// <summary>
        ///     Default constructor. To use when caller doesn't need to log additional message.
        ///     Platform will auto-populate caller request.
        /// </summary>
        public AuditThisAPICall()
        {
        }
        /// <summary>
        ///     Use this constructor to specify message.
        /// </summary>
        /// <param name="message">Replaces default message.</param>
        public AuditThisAPICall(string message)
        {
            this.auditMessageString = message;
        }

        /// <summary>
        ///     Use this constructor to specify message and/or extended audit type.
        /// </summary>
        /// <param name="auditType">Specify extended audit type.</param>
        /// <param name="message">Replaces default message.</param>
        public AuditThisAPICall(AuditType auditType, string message = "")
        {
            this.additionalAuditType = auditType;
            this.auditMessageString = message;
        }
        /// <summary>
        /// Method executed when OnActionExecuting.
        /// </summary>
        /// <param name="actionContext">Web site action context.</param>
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            // The message for this call is not stored yet, so this only traces the generated text,
            // and its result is discarded.
            AddTraceHelperInfo(string.Empty,
                    actionContext.HttpContext.Request);
            // The attribute instance is shared by every request, so the start time goes in the
            // request's Items, keyed on this attribute, rather than in a field.
            actionContext.HttpContext.Items[(this, nameof(timeExecutingString))] = DateTime.Now;

            // A null message stores nothing, and an empty one stores an empty string. Either way,
            // AddTraceHelperInfo later falls back to the generated text.
            if(this.auditMessageString != null)
            {
                // this call's message: one attribute serves every call
                actionContext.HttpContext.Items[this] = ReplacePlaceholders(auditMessageString, actionContext);
            }
        }

        /// <summary>
        /// Captures the time at start/end of actions to audit logs with userId of the caller.
        /// </summary>
        /// <param name="actionExecutedContext">Context holds user and action.</param>
        public override void OnActionExecuted(ActionExecutedContext
            actionExecutedContext)
        {
            // The user is read after the action has already run. If none is found, the action's
            // result is replaced by an Unauthorized error.
            DTO_User userObject = ControllerHelperUtils.getUserFromRequest(actionExecutedContext.HttpContext.Request);
            if (userObject == null)
            {   
                throw new Utilities.FoundationsException(System.Net.HttpStatusCode.Unauthorized, "Activity logging was not able to get User Object.", "Make sure that RequiresAuthentication or RequiresAuthorizationFor is setting up user appropriately.", false);
            }

            // This returns the stored message if it is not empty. Otherwise it returns the
            // generated "OnActionExecuting - <user> called API: <url>" text.
            string methodCallDescriptionString = AddTraceHelperInfo( "OnActionExecuting - " , actionExecutedContext.HttpContext.Request);
            string actionString = string.Empty;
            // This relies on OnActionExecuting having stored the start time for this request. A
            // missing entry makes the unboxing cast throw.
            TimeSpan serviceProcessSpan = DateTime.Now.Subtract((DateTime)actionExecutedContext.HttpContext.Items[(this, nameof(timeExecutingString))]);
            AuditBL.AddActivity( Helper.SafeToString( actionExecutedContext.HttpContext.Connection.RemoteIpAddress ) , userObject.Id ,ActivityType.AUDIT_TRAIL  , methodCallDescriptionString,serviceProcessSpan );
         }

        /// <summary>
        ///     Called from PRE and POST web service calls to make one.
        /// </summary>
        /// <param name="eventExecuted">Identifies the coll source: OnActionExecuting or OnActionExecuted .</param>
        /// <param name="request">HTTP request.</param>
        /// <returns></returns>
        private string AddTraceHelperInfo(string eventExecuted,
                HttpRequest request)
        {
            DTO_User userObject = ControllerHelperUtils.getUserFromRequest(request);
            string tempStr;
            tempStr = eventExecuted + "User called API: " + Convert.ToString(UriHelper.GetDisplayUrl(request));
            
            tempStr = eventExecuted +
                ( userObject == null ? "" :  userObject.FullName )  + " called API: " + 
                UriHelper.GetDisplayUrl(request.HttpContext.Request);
            TracerHelper.Info( "OnActionExecuting - " +  tempStr,"Platform","AddTraceHelperInfo");
            string callMessageString = request.HttpContext.Items[this] as string;
            // If neither a message nor the placeholders produced any text, the generated
            // description is logged instead.
            if (string.IsNullOrEmpty(callMessageString))
            {
                TracerHelper.Info( $"{eventExecuted} - Inside empty auditmsg, filling it up:" + tempStr,"Platform", "AddTraceHelperInfo") ;
                callMessageString = tempStr;
            }
            return callMessageString;
        }

        public static string ReplacePlaceholders(string template, ActionExecutingContext context)
        {
            // Each "{name}" is replaced by the action argument of that name. For example, "Deleted
            // {id}" with id=42 becomes "Deleted 42". Unknown or null arguments leave the
            // placeholder as written, and "{}" is never matched.
            var regex = new System.Text.RegularExpressions.Regex(@"\{([^}]+)\}", System.Text.RegularExpressions.RegexOptions.Compiled);
            return regex.Replace(template, match =>
            {
                string key = match.Groups[1].Value;
                if (context.ActionArguments.TryGetValue(key, out var value) && value != null)
                {
                    return value.ToString();
                }
                return match.Value; // leave placeholder unchanged
            });
        }
    }

}
