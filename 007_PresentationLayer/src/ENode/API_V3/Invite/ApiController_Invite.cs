/*
 * Exposes invite endpoints under API/v3/Invite: listing the logged-in user's invitees, sending new
 * invites and resending one. Each authenticated action finds the current user through
 * ControllerHelper, passes the request to InviteBL, and maps the business result into an API DTO.
 * The OPTIONS actions only add option headers and return an empty body, answering preflight
 * requests for the matching routes.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.DataTransferObjects.APIDTOs;
using ValtaTo.PresentationLayer.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    [ApiController]
    [Route("API/v3/Invite")]
    public class InviteController : ControllerBase
    {
        [HttpOptions]
        [Route("")]
        public IActionResult GetInviteController()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [HttpGet]
        [Route("")]
        [RequiresAuthentication]
        public List<ApiDTO_Invite> BuildInvitees()
        {
            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);
            Response_GetInvitees invitees = InviteBL.GetInvitees(loggedinuser);
            List<ApiDTO_Invite> apiInvitees = new List<ApiDTO_Invite>();
            // A null result from GetInvitees leaves the list empty rather than null, so the caller
            // still gets a JSON array.
            if (invitees != null)
            {
                List<DTO_Invitee> invitees1 = invitees.Invitees;
                apiInvitees = invitees1.Select(x => new ApiDTO_Invite(x)).ToList();
            }
            
            return apiInvitees;
        }

        [HttpOptions]
        [Route("SendInvite")]
        public IActionResult SendInvitesOptions(InviteesDTO request)
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [HttpPost]
        [Route("SendInvite")]
        [RequiresAuthentication]
        public EmailInviteResponse SendInvites([FromBody] InviteesDTO request)
        {
            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);

            
            InviteBL inviteBL = new ValtaTo.BusinessLayer.InviteBL();
            DTO_SendEmail mailresult = inviteBL.SendInvite(request, loggedinuser);
            EmailInviteResponse certresult = new EmailInviteResponse(mailresult);

            // Status is set true only when the mail result carried no messages. Any message counts
            // as failure, and an extra INVITE NOT SENT error is appended, so two source messages
            // come back as three.
            if (certresult.MessageResults == null || certresult.MessageResults.Count == 0)
            {
                certresult.status = true;
            }
            else
            {
                certresult.MessageResults.Add(new MessageResult(ValtaTo.Utilities.Helper.MessageResultFieldTypes.SELECTSMTPHOST.ToString(), "INVITE NOT SENT", ValtaTo.Utilities.Helper.Status.ERROR, string.Empty));
            }

            return certresult;
        }

        [HttpOptions]
        [Route("ResendInvite")]
        public IActionResult ResendInviteOptions(ApiDTO_ReInviteReq request)
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }

        [HttpPut]
        [Route("ResendInvite")]
        [RequiresAuthentication]
        public ApiDTO_ReInviteReq ResendInvite([FromBody] ApiDTO_ReInviteReq request)
        {
            // Only these four fields are copied into the business-layer DTO. On success the
            // original API request object is echoed back as the response.
            DTO_ReInviteReq obj = new DTO_ReInviteReq();
            obj.EmailAddress = request.EmailAddress;
            obj.EmailMessage = request.EmailMessage;
            obj.FirstName = request.FirstName;
            obj.LastName = request.LastName;

            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);
            InviteBL obj_inviteBL = new InviteBL();
            bool IsInvited = obj_inviteBL.ReInvite(obj, loggedinuser);

            if (IsInvited)
            {
                return request;
            }
            else
            {
                // A false from ReInvite becomes an exception whose hint is looked up by the same
                // text used as the message.
                throw new ValtaTo.Utilities.FoundationsException("INVITE NOT SENT", InviteBL.Validation_err_message_hints["INVITE NOT SENT"]);
            }


        }
    }
}
