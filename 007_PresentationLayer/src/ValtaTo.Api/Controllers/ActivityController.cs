/*
 * Exposes two authenticated POST endpoints that record user activity. PostActivity copies the
 * posted fields into an audit record, requires a logged-in user, stores the record through
 * AuditBL.AddActivity and returns a fresh response object. It throws when no user is found or
 * nothing was stored. FormPrintAudit writes a print message to the audit log and the tracer, then
 * returns an empty response even when no user is found.
 */
using ValtaTo.API;
using ValtaTo.BusinessLayer;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using ValtaTo.PresentationLayer.ControllerHelpers;

namespace ValtaTo.API
{
    /// <summary>
    /// Activity controller to spot forms usage.
    /// </summary>
    /// <remarks>API Attributes: +Service:ActivityController</remarks>
    [ApiController]
    [Route("API/V3/Activity")]
    public class ActivityController: ControllerBase
    {
        /// <summary>
        /// Maintains activity logs of all json patient flow form requests in database
        /// </summary>
        /// <param name="request">PostActivity request</param>
        /// <returns></returns>
        [HttpPost]
        [RequiresAuthentication]
        [Route("PostData")]
        public ActivityAPIDTO_ActivityDetails PostActivity(ActivityAPIDTO_ActivityDetails request)
        {
            // The response holds only the address seen on the connection; none of the posted
            // fields are copied back to the caller.
            ActivityAPIDTO_ActivityDetails apidto = new ActivityAPIDTO_ActivityDetails(Helper.SafeToString(Request.HttpContext.Connection.RemoteIpAddress));

            DTO_ActivityAudit requestObject = new DTO_ActivityAudit(Helper.SafeToString(Request.HttpContext.Connection.RemoteIpAddress));
            requestObject.Id = request.Id;
            requestObject.SessionId = request.SessionId;
            // This IPAddress comes from the client's request body, unlike the connection address
            // passed to the constructor above.
            requestObject.IPAddress = request.IPAddress;
            requestObject.Longitude = request.Longitude;
            requestObject.Latitude = request.Latitude;
            requestObject.AuditedOn = request.AuditedOn;
            requestObject.ActivityType = request.ActivityType;
            requestObject.ActivityMessage = request.ActivityMessage;
            requestObject.ApiActiveTime = request.ApiActiveTime;
            requestObject.DeploymentVersion = request.DeploymentVersion;
            requestObject.UserId = request.UserId;
            requestObject.Available = request.Available;

            DTO_User user = PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(this.Request);
            if (user != null)
            {
                // Result blocks until the insert completes, and a return of 0 or less counts as
                // nothing stored.
                int iReturn = AuditBL.AddActivity(requestObject).Result;
                if (iReturn > 0)
                {
                    return apidto;
                }
                else
                {
                    throw new FoundationsException("Something is wrong! Activity was not posted.", "", false);
                }
            }
            else
            {
                // This uses the same message as the failed insert, so a caller cannot tell a
                // missing user from a failed write.
                throw new FoundationsException("Something is wrong! Activity was not posted.", "", false);
            }

        }

        /// <summary>
        /// Maintains activity logs of all forms printing in database
        /// </summary>
        /// <param name="requestAudit">FormPrintAudit request</param>
        [RequiresAuthentication]
        [HttpPost]
        [Route("Form/Audit")]
        public FormActivityAPIDTO_FormActivity FormPrintAudit(FormActivityAPIDTO_FormActivity requestAudit)
        {
            string strLogMessage = string.Empty;
            FormActivityAPIDTO_FormActivity apidto = new FormActivityAPIDTO_FormActivity();

            DTO_User user = PresentationLayer.ControllerHelpers.ControllerHelper.GetLoggedInUser(Request);
            if (user != null)
            {
                // FormType 0 gives "Protocol Form"; any other value, such as 2, gives "Patient
                // Flow".
                string formtype = ((requestAudit.FormType == 0) ? "Protocol Form" : "Patient Flow");
                formtype = formtype ?? "";
                // For example, FormType 1 and dataObjectId 42 give "{FullName} printed Patient
                // Flow (Patient Activity Form) : Order#42".
                strLogMessage = string.Format("{0} printed {1} (Patient Activity Form) : Order#{2}", user.FullName, formtype, requestAudit.dataObjectId);
                AuditBL.AddAudit(user, AuditType.UserAction, strLogMessage);
                TracerHelper.Info(strLogMessage, "Platform", "FormPrintAudit");
            }

            // This is returned whether or not a user was found, so an absent user is not reported
            // as an error.
            return apidto;
        }
    }
}
