/*
 * Serves the public page endpoints under API/v3/Page: contacting support, starting a password
 * reset, resending and confirming the registration email, and verifying and then setting a reset
 * password. Each action copies fields from the bound DTO into a business-layer request, calls a
 * UserBL or ContactSupportBL method, and returns that call's MessageResults, sometimes with its
 * own status messages added. The reset flow spans two calls. verifypassword checks the Id, TimeId
 * and link guid. password then looks up the stored reset details by link guid, sets the new
 * password, and deletes those details once the new password is accepted.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using ValtaTo.PresentationLayer;
using ValtaTo.PresentationLayer.ControllerHelpers;
using ValtaTo.Utilities;
using Microsoft.AspNetCore.Mvc;
using static ValtaTo.DataTransferObjects.MessageStatus;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.API.V3;

/// <summary>
/// ApiController makes complex parameters without a binding attribute bind from the body, and it
/// returns a 400 response automatically when model validation fails.
/// </summary>
[ApiController]
[Route("API/v3/Page")]
public class PageController : ControllerBase
{

    public PageController()
    {

    }

    /// <summary>
    /// Answers OPTIONS on the contact route by adding the headers from OptionsHeaderProvider and
    /// returning an empty body.
    /// </summary>
    [HttpOptions("contact")]
    public IActionResult ContactOption()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);

        return new EmptyResult();
    }

    /// <summary>
    /// Copies the five contact fields into a Request_ContactSupport and returns the service's
    /// messages, plus either a success message or a general failure message followed by per-field
    /// errors.
    /// </summary>
    [HttpPost]
    [Route("contact")]
    public PageApiDTO_ContactAPI Contact([FromBody] PageApiDTO_Contact contact)
    {
        PageApiDTO_ContactAPI responseContact = new PageApiDTO_ContactAPI();
        Request_ContactSupport requestContactSupport = new Request_ContactSupport();

        requestContactSupport.FullName = contact.FullName;
        requestContactSupport.EmailAddress = contact.EmailAddress;
        requestContactSupport.PhoneNumber = contact.PhoneNumber;
        requestContactSupport.Organization = contact.Organization;
        requestContactSupport.Message = contact.Message;

        DataTransferObjects.Response_ContactSupport serviceResponse =
            BusinessLayer.ContactSupportBL.AddContactSupport(requestContactSupport);

        responseContact.MessageResults = serviceResponse.MessageResults;

        // The failure status message is added after any messages the service already returned.
        // Per-field errors come from Status.MessageResults, a dictionary keyed by field name. The
        // message text uses the key "SupportMessage" rather than "Message".
        if (serviceResponse.Status.OperationStatus == StatusType.Failure)
        {
            responseContact.MessageResults.Add(
                new MessageResult(MessageResultFieldTypes.Status.ToString(),
                "Sorry, operation failed. Please correct the errors below and try again.",
                Status.FAILURE,
                string.Empty)
            );

            MessageResult currentResult;

            // Fields are checked in a fixed order, so errors appear as FullName, EmailAddress,
            // PhoneNumber, Organization, SupportMessage. Each one is re-tagged with the Status
            // field type, so the client sees the text but not which field it belongs to.
            if (serviceResponse.Status.MessageResults.TryGetValue("FullName", out currentResult))
            {
                responseContact.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Status.ToString(), currentResult.Message, Status.FAILURE, string.Empty));
            }
            if (serviceResponse.Status.MessageResults.TryGetValue("EmailAddress", out currentResult))
            {
                responseContact.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Status.ToString(), currentResult.Message, Status.FAILURE, string.Empty));
            }
            if (serviceResponse.Status.MessageResults.TryGetValue("PhoneNumber", out currentResult))
            {
                responseContact.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Status.ToString(), currentResult.Message, Status.FAILURE, string.Empty));
            }
            if (serviceResponse.Status.MessageResults.TryGetValue("Organization", out currentResult))
            {
                responseContact.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Status.ToString(), currentResult.Message, Status.FAILURE, string.Empty));
            }
            if (serviceResponse.Status.MessageResults.TryGetValue("SupportMessage", out currentResult))
            {
                responseContact.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Status.ToString(), currentResult.Message, Status.FAILURE, string.Empty));
            }
        }
        else
        {
            responseContact.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Status.ToString(),
                "Success. Thank you for contacting us.",
                Status.SUCCESS,
                string.Empty)
            );

            // The list cannot be empty here because the success message was just added. If the
            // service already returned messages, though, Value gets the first of those rather than
            // the success text.
            responseContact.Value = responseContact.MessageResults.FirstOrDefault().Message;
        }

        return responseContact;
    }

    /// <summary>
    /// Completes a reset. It looks up the stored reset details by the link guid from the form, and
    /// a missing record produces the "Password Link is Expired" message.
    /// </summary>
    [HttpPut]
    [Route("password")]
    public PageApiDTO_PasswordAPI Password([FromForm] PageApiDTO_ResetPassword passwordDetails)
    {
        string passwordAPIDTO = string.Empty;
        PageApiDTO_PasswordAPI pageAPIDTOPassword = new PageApiDTO_PasswordAPI();

        DTO_UserPassDetails retrieveDetails = new DTO_UserPassDetails();
        retrieveDetails.AppGUID = passwordDetails.linkguid;
        retrieveDetails = ValtaTo.BusinessLayer.UserBL.GetUserPassDetails(retrieveDetails, true);

        if (retrieveDetails != null)
        {
            // An Id is required. Without one, the method returns a Forbidden-tagged failure and
            // never attempts the reset.
            if ((passwordDetails == null) || (string.IsNullOrEmpty(passwordDetails.Id)))
            {
                pageAPIDTOPassword.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Forbidden.ToString(), "INCORRECT PASSWORD DETAILS", Status.FAILURE, string.Empty));
                return pageAPIDTOPassword;
            }

            Request_UserSetNewPassword request = new Request_UserSetNewPassword();
            request.Id = passwordDetails.Id;
            request.TimeId = passwordDetails.TimeId;
            // Both password fields arrive encrypted and are decrypted by UserBL.Decrypt. Empty
            // input becomes an empty string without calling Decrypt, so SetNewPassword validates
            // the blank value itself.
            request.Password = Helper.IsNullOrEmpty(passwordDetails.Password) ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(passwordDetails.Password);
            request.ReenterPassword = Helper.IsNullOrEmpty(passwordDetails.ReenterPassword) ? string.Empty : ValtaTo.BusinessLayer.UserBL.Decrypt(passwordDetails.ReenterPassword);

            DataTransferObjects.Response_UserSetNewPassword response = ValtaTo.BusinessLayer.UserBL.SetNewPassword(request);
            pageAPIDTOPassword.MessageResults = response.MessageResults;

            if (response.Status.OperationStatus == StatusType.Success)
            {
                // The stored reset details are deleted only when SetNewPassword reports Success.
                // On failure they are kept.
                ValtaTo.BusinessLayer.UserBL.DeleteUserPassDetails(retrieveDetails);
            }
                              
        }
        else
        {
            pageAPIDTOPassword.MessageResults.Add(new MessageResult(MessageResultFieldTypes.Forbidden.ToString(), "Password Link is Expired", Status.FAILURE, string.Empty));           
        }
        
        // Value is always an empty string, so callers must read MessageResults to learn the
        // outcome.
        pageAPIDTOPassword.Value = passwordAPIDTO;
        return pageAPIDTOPassword;
    }

    /// <summary>
    /// Answers OPTIONS on the forgotpassword route in the same way as ContactOption.
    /// </summary>
    [HttpOptions("forgotpassword")]
    public IActionResult ForgotPasswordOption()
    {
        OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);

        return new EmptyResult();
    }

    /// <summary>
    /// Starts a password reset for an email address. An empty address is rejected before any
    /// business call.
    /// </summary>
    [HttpPost]
    [Route("forgotpassword")]
    public PageApiDTO_ForgotPasswordAPI ForgotPassword([FromBody] PageApiDTO_ForgotPassword UserDetails)
    {
        PageApiDTO_ForgotPasswordAPI pageAPIDTOForgotPassword = new PageApiDTO_ForgotPasswordAPI();

        if (string.IsNullOrEmpty(UserDetails.EmailAddress))
        {
            pageAPIDTOForgotPassword.MessageResults.Add(new MessageResult(MessageResultFieldTypes.InvalidPasswordError.ToString(), "Invalid Email", Status.FAILURE, string.Empty));
            return pageAPIDTOForgotPassword;
        }

        DataTransferObjects.Response_UserInitiateResetPassword response;

        response = BusinessLayer.UserBL.InitiateResetPassword(UserDetails.EmailAddress);

        pageAPIDTOForgotPassword.MessageResults = response.MessageResults;

        // On failure, the attempt is traced and audited with the user's status and first message.
        // This requires a failing response to carry at least one MessageResult.
        if (response.Status.OperationStatus == StatusType.Failure)
        {
            string text = "Operation failed for user " + UserDetails.EmailAddress;
            TracerHelper.Info(text, "Platform", "ForgotPassword");
            BusinessLayer.AuditBL.AddAudit(null, AuditType.Errors, text + " with status as - " + response.UserStatus + ":" + pageAPIDTOForgotPassword.MessageResults[0].Message, null);
        }

        // Value is "Success" whether or not the reset started. Any failure detail appears only in
        // MessageResults.
        pageAPIDTOForgotPassword.Value = "Success";

        return pageAPIDTOForgotPassword;


    }

    [HttpPost]
    [Route("confirmregistration")]
    public PageApiDTO_ConfirmRegistrationAPI SendConfirmRegistration([FromForm] PageApiDTO_ConfirmRegistration UserDetails)
    {
        PageApiDTO_ConfirmRegistrationAPI pageAPIDTOConfirmRegistration = new PageApiDTO_ConfirmRegistrationAPI();
        string EmailMessage = string.Empty;

        DataTransferObjects.Response_UserSendConfirmRegistration response;

        response = BusinessLayer.UserBL.SendConfirmRegistration(UserDetails.EmailAddress.Trim().ToLower());

        pageAPIDTOConfirmRegistration.MessageResults = response.MessageResults;
        // On failure, the method builds an HTML message from UserStatus. Known statuses append an
        // explanation after the failure sentence. Any other status, including null, replaces the
        // whole message with neutral text that neither confirms nor denies that the address is
        // registered.
        if (response.Status.OperationStatus == StatusType.Failure)
        {
            EmailMessage = "Sorry, sending confirm registration email failed.";

            switch (response.UserStatus)
            {
                case "Confirmed":
                    EmailMessage = EmailMessage + "<br /><br />You have confirmed your registration, but waiting for Foundations administrator's approval.";
                    break;
                case "Auto-Approved":
                case "Approved":
                    // The sign-in link is built from the NodeDomainName app setting plus
                    // "/ux/index.html#signin".
                    EmailMessage = EmailMessage + "<br /><br />Your registration is already approved. You can <a style='font-family: Arial, sans-serif; font-size: 14px' href='" + Helper.GetNodeConfigurationAppSetting(AppSetting.NodeDomainName) + "/ux/index.html#signin'>sign in</a> to use the application.";
                    break;
                case "Rejected":
                    EmailMessage = EmailMessage + "<br /><br />Your registration has been received, but has been rejected by Foundations administrator.";
                    break;
                case "Deleted":
                    EmailMessage = EmailMessage + "<br /><br />Your account has been deleted by administrator.";
                    break;
                default:
                    EmailMessage = "If the email address you entered was the correct registered email address, we have sent you the confirmation email. If you do not receive any email, please check your spam folder or <a style='font-family: Arial, sans-serif; font-size: 14px' href='#contact'>contact support</a> for more details. Otherwise, you can <a style='font-family: Arial, sans-serif; font-size: 14px' href='#register'>register</a> for a new account.";
                    break;
            }

            // The final message is traced and audited, then added as an InvalidEmail-tagged
            // failure after the service's own messages.
            string text = "Operation failed for user " + UserDetails.EmailAddress;
            TracerHelper.Info(text, "Platform", "SendConfirmRegistration");
            BusinessLayer.AuditBL.AddAudit(null, AuditType.Errors, text + " with status as - " + response.UserStatus + ":" + EmailMessage, null);
            pageAPIDTOConfirmRegistration.MessageResults.Add(new MessageResult(MessageResultFieldTypes.InvalidEmail.ToString(), EmailMessage, Status.FAILURE, string.Empty));

        }

        return pageAPIDTOConfirmRegistration;
    }


    /// <summary>
    /// Checks a reset link. Id, TimeId and linkguid all come from the body, since the parameter has
    /// no binding attribute. Value becomes true only when VerifyResetPassword reports Success and
    /// otherwise keeps its default.
    /// </summary>
    [HttpPost]
    [Route("verifypassword")]
    public PageApiDTO_VerifyPasswordAPI VerifyResetPassword(PageApiDTO_ResetPassword passwordRequest)
    {
        PageApiDTO_VerifyPasswordAPI pageAPIDTOVerifyPassword = new PageApiDTO_VerifyPasswordAPI();

        DataTransferObjects.Response_UserVerifyResetPassword response;

        response = BusinessLayer.UserBL.VerifyResetPassword(passwordRequest.Id, passwordRequest.TimeId, passwordRequest.linkguid);

        pageAPIDTOVerifyPassword.MessageResults = response.MessageResults;

        if (response.Status.OperationStatus == StatusType.Success)
        {
            pageAPIDTOVerifyPassword.Value = true;
        }

        return pageAPIDTOVerifyPassword;

    }

    /// <summary>
    /// Confirms a registration from the form's Id and TimeId. The confirmed EmailAddress is
    /// returned only on Success, alongside the service messages.
    /// </summary>
    [HttpPut]
    [Route("emailconfirmation")]
    public PageApiDTO_ConfirmRegistration ConfirmRegistration([FromForm] PageAPIConfirmEmail confirmRegistrationRequest)
    {
        PageApiDTO_ConfirmRegistration confirmRegitrationResponse = new PageApiDTO_ConfirmRegistration();

        DataTransferObjects.Response_UserConfirmRegistration response;

        response = BusinessLayer.UserBL.ConfirmRegistration(confirmRegistrationRequest.Id,
                                                              confirmRegistrationRequest.TimeId
                                                             );

        confirmRegitrationResponse.MessageResults = response.MessageResults;
        if (response.Status.OperationStatus == StatusType.Success)
        {
            confirmRegitrationResponse.EmailAddress = response.EmailAddress;
        }

        return confirmRegitrationResponse;
    }

}
