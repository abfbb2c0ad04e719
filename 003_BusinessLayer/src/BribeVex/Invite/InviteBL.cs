/*
 * Records invitations sent by a signed-in user and emails each invitee a registration link.
 * SendInvite checks a batch of rows with Validate_SendInvites. For each filled row it opens a
 * read-committed transaction scope, and checkInvite decides through InviteDAL whether this is a
 * first invite or a re-invite. SendInviteEmail is then called only when the data layer returns a
 * positive result. ReInvite follows the same path for a single person. SendInviteEmail takes every
 * SMTP, address and link setting from node configuration and absorbs its own exceptions, so the
 * recorded invites are kept even when mail fails.
 */
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using System;
using ValtaTo.Utilities;
using ValtaTo.BusinessLayer.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Net.Mail;
using System.Transactions;
using System.Text.RegularExpressions;

namespace ValtaTo.BusinessLayer
{
    public class InviteBL
    {
        #region Constructoor

        public InviteBL()
        {
            // The list is created here so that a new instance never exposes a null DTOInvitees.
            DTOInvitees = new List<DTO_Invitee>();
        }
        #endregion

        #region Fields
        public const string Ruleset_SendInvites = "SendInvites", Ruleset_ReInvite = "ReInvite";
        /// <summary>
        /// Error code that SendInvite and ReInvite attach to the FoundationsException they throw;
        /// Validation_err_message_hints maps this code to the text shown to users.
        /// </summary>
        public const string ERR_UNABLE_TO_SEND_INVITE = "INVITE NOT SENT";

        /// <summary>
        /// The Invitee information to return to the caller. Will be filled and returned only if applicable.
        /// </summary>
        public List<DTO_Invitee> DTOInvitees
        {
            get
                ;set;
        }
        #endregion

        #region Private Methods

        private ValidationResults Validate_SendInvites(List<InviteDetails> request)
        {
            ValidationResults _errors = new ValidationResults();
            int errorContol = 0;
            foreach(var _req in request){
            // A row counts as entered when any one of the three fields has text, and only entered
            // rows are checked.
            if (!(string.IsNullOrEmpty(_req.FirstName) && string.IsNullOrEmpty(_req.LastName) && string.IsNullOrEmpty(_req.EmailAddress)))
            {
               
                if (string.IsNullOrEmpty(_req.FirstName ))
                {
                    _errors.AddResult(new ValidationResult("First Name cannot be empty", null, "Invite","Invite", null));
                }
                else if (_req.FirstName.Length > 50)
                {
                    _errors.AddResult(new ValidationResult("First Name cannot be more than 50 characters", null, "Invite", "Invite", null));
                }

                if (string.IsNullOrEmpty(_req.LastName))
                {
                    _errors.AddResult(new ValidationResult("Last Name cannot be empty", null, "Invite", "Invite", null));
                }
                else if (_req.LastName.Length > 50)
                {
                    _errors.AddResult(new ValidationResult("Last Name cannot be more than 50 characters", null, "Invite", "Invite", null));
                }

                if (string.IsNullOrEmpty(_req.EmailAddress))
                {
                    _errors.AddResult(new ValidationResult("EmailAddress Name cannot be empty", null, "Invite", "Invite", null));
                }
                else if (_req.EmailAddress.Length > 100)
                {
                    _errors.AddResult(new ValidationResult("EmailAddress  cannot be more than 100 characters", null, "Invite", "Invite", null));
                }

                Regex EmailAddressRegex = new Regex(@"^[\w\'\.=-]+@[\w\.-]+\.[\w]{2,4}$");
                if (_req.EmailAddress != null)
                {
                    var emailMatch = EmailAddressRegex.Match(_req.EmailAddress);
                    if (!emailMatch.Success)
                    {
                        _errors.AddResult(new ValidationResult("Invalid email address format. Allowed format: name@company.domain", null, "EmailAddress", "EmailAddress", null));
                    }
                }
            }
            else
            {
                // Counts fully blank rows, which are skipped without any error.
                errorContol++;
               
            }
            }
            // The prompt is added only when exactly three rows were fully blank, so for a
            // three-row request it fires when nothing at all was entered.
            if (errorContol == 3)
            {
                _errors.AddResult(new ValidationResult("Please Enter at least one entry to send Invite", null, "Invite", "Invite", null));
            }
            if (!_errors.IsValid)
            {
              return _errors;
            }

            return _errors;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Static lookup of the invitees recorded for the signed-in user, keyed by userContext.Id.
        /// </summary>
        public static Response_GetInvitees GetInvitees(DTO_User userContext)
        {
            Response_GetInvitees response = new Response_GetInvitees();
            try
            {
                int signInUserId = userContext.Id;
                InviteDAL dalInvite = new InviteDAL();
                List<DTO_Invitee> listInvitees = dalInvite.GetInvitees(signInUserId);
               
                response.Invitees = listInvitees;
                response.Status.OperationStatus = ValtaTo.DataTransferObjects.MessageStatus.StatusType.Success;
            }
            catch (Exception e)
            {


                // Logs the failure with the user's full name and any proxy master user name, then
                // rethrows the original exception unchanged to the caller.
                ErrorHandler.AppHandleError(e,userContext.FirstName + " "+userContext.LastName,"",userContext.proxyMasterUserName != null ? userContext.proxyMasterUserName : "");
                throw;
            }
            return response;
        }
		#endregion

        #region Public Shared Methods
        /// <summary>
        /// Validates the whole batch first, so a single bad row stops every invite in the batch. On
        /// success each row is written and emailed in its own transaction scope. On failure the
        /// validation messages are returned in response.MessageResults and nothing is written.
        /// </summary>
        public DTO_SendEmail SendInvite(InviteesDTO request, DTO_User userContext)
        {
            DTO_SendEmail response = new DTO_SendEmail();
            List<ValidationResults> _errors = new List<ValidationResults>();
            try
            {

                int signInUserId = userContext.Id;
            

                var eResult = Validate_SendInvites(request.invitees);
                if (!eResult.IsValid)
                {
                    _errors.Add(eResult);
                }

                if (eResult.IsValid)
                {
                    InviteDAL dalInvite = new InviteDAL();

                    // The inviter is read again by id, so the name in the email and subject comes
                    // from stored user data and not from userContext.
                    DTO_User invitingUser = UserBL.GetUserShallowById(signInUserId);
                    string invitingUserFullName = invitingUser.FirstName + " " + invitingUser.LastName;
                    foreach (var dtoInvite in request.invitees)
                    {
                        // TransactionScopeOption.Required option ensures that a new scope will be  created  
                        // of if a scope already exists, it will be joined 
                        TransactionOptions trxnOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                        // Each invitee gets a separate scope, so a failure on a later row does not
                        // undo invites already completed for earlier rows. The exception still
                        // leaves SendInvite wrapped in a FoundationsException.
                        using (TransactionScope trxn = new TransactionScope(TransactionScopeOption.Required, trxnOptions))
                        {
                            // Validation has already rejected partly filled rows, so this check
                            // only skips the fully blank ones. Their scope still completes, with
                            // nothing written.
                            if (!string.IsNullOrEmpty(dtoInvite.FirstName) &&
                                !string.IsNullOrEmpty(dtoInvite.LastName) &&
                                !string.IsNullOrEmpty(dtoInvite.EmailAddress))
                            {
                                // A positive result from the data layer is the only condition that
                                // triggers the email.
                                var result = checkInvite(dalInvite, signInUserId, dtoInvite);
                                if (result > 0)
                                {
                                    // assumption, if the invite was sent or not, we should still complete
                                    // the transaction so that database changes happen (aka, an invite is recorded)
                                    SendInviteEmail(invitingUserFullName, dtoInvite.EmailAddress, dtoInvite.FirstName + " " + dtoInvite.LastName, dtoInvite.EmailAddress, request.message);
                                }
                            }
                            // The email is started before Complete. SendInviteEmail catches its
                            // own errors, so a mail failure cannot stop the commit.
                            trxn.Complete();
                        }
                    }
                }
                else
                {
                    // Each validation message becomes an error MessageResult, and the caller
                    // receives them in the returned response rather than as an exception.
                    foreach (ValidationResult _res in eResult)
                        response.MessageResults.Add(new DataTransferObjects.MessageResult(Helper.MessageResultFieldTypes.FormattedMessage.ToString(), _res.Message, Helper.Status.Error, "VISUAL UNIT CANNOT BE UPDATED"));
                }

            }
            catch (Exception e)
            {
                // Any failure in validation setup, data access or the transaction is rethrown as a
                // FoundationsException carrying ERR_UNABLE_TO_SEND_INVITE and the original
                // message.
                throw new FoundationsException(e.Message, ERR_UNABLE_TO_SEND_INVITE, false);
            }
            return response;

        }

        /// <summary>
        /// Single-person form of SendInvite. It does not run Validate_SendInvites, and it returns
        /// true only when the data layer result is positive and SendInviteEmail reports success.
        /// </summary>
        public bool ReInvite(DTO_ReInviteReq request, DTO_User userContext)
        {
            bool blnRetVal = false;

            try
            {
                int signInUserId = userContext.Id;

                UserDAL dalUser = new UserDAL();

                DTO_User invitingAdministrator = UserBL.GetUserShallowById(signInUserId);
                string invitingUserFullName = "Foundations Administrator";
                invitingUserFullName = invitingAdministrator.FirstName + " " + invitingAdministrator.LastName;

                // TransactionScopeOption.Required option ensures that a new scope will be  created  
                // of if a scope already exists, it will be joined 
                TransactionOptions trxnOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();
                using (TransactionScope trxn = new TransactionScope(TransactionScopeOption.Required, trxnOptions))
                {
                    InviteDAL dalInvite = new InviteDAL();
                    // The request fields are copied into an InviteDetails so that the same
                    // checkInvite path used for batches can decide between an invite and a
                    // re-invite.
                    InviteDetails _dto = new InviteDetails();
                    _dto.FirstName = request.FirstName;
                    _dto.LastName = request.LastName;
                    _dto.EmailAddress = request.EmailAddress;

                    var result = checkInvite(dalInvite, signInUserId, _dto);

                    // Complete is called before the email here, but the scope is only disposed
                    // after SendInviteEmail returns, so the commit happens once the mail attempt
                    // is over.
                    trxn.Complete();


                    if (result > 0)
                    {

                        // assumption, if the invite was sent or not, we should still complete
                        // the transaction so that database changes happen (aka, an invite is recorded)
                        blnRetVal = SendInviteEmail(invitingUserFullName, _dto.EmailAddress, _dto.FirstName + " " + _dto.LastName, _dto.EmailAddress, request.EmailMessage);
                    }
                }
            }
            catch (Exception e)
            {
                throw new FoundationsException(e.Message, ERR_UNABLE_TO_SEND_INVITE, false);
            }

            return blnRetVal;
        }
		#endregion

        #region Public Methods
        /// <summary>
        /// Returns whatever the chosen InviteDAL call returns; both callers treat a value above
        /// zero as permission to send the email.
        /// </summary>
        private int checkInvite(InviteDAL inviteDAL, int signInUserId, InviteDetails dtoInvite)
        {
            // A value of zero or below from GetInviteDetails means this inviter has no earlier
            // invite on record for this invitee.
            int invitee_uid = inviteDAL.GetInviteDetails(signInUserId, dtoInvite);

            // if this is the first time the inviter is "inviting" this invitee, then call a function to send the invite and record that "Invited" happened
            // otherwise if the invitee has been previously invited, call a function to record the additional invitation and call a function to send the re-invite

            const string INVITE_STATUS_HISTORY_INVITED = "Invited";
            const string INVITE_STATUS_HISTORY_REINVITED = "Re-invited";

            // Example: a first invite to a new address gets uid 0 and goes to SendInvite with
            // "Invited". Sending to the same address again finds a positive uid and goes to
            // ReInvite with "Re-invited", keyed by that uid.
            if (invitee_uid <= 0)
            {
                return inviteDAL.SendInvite(signInUserId, dtoInvite, INVITE_STATUS_HISTORY_INVITED);
            }
            else
            {
                return inviteDAL.ReInvite(invitee_uid, dtoInvite, INVITE_STATUS_HISTORY_REINVITED);
            }
        }
        /// <summary>
        /// Sends the invite.
        /// </summary>
        /// <param name="invitingUserFullName">Full name of the inviting user.</param>
        /// <param name="inviteeEmailAddress">The email address of the recipient</param>
        /// <param name="inviteeFullName">Full name of the recipient</param>
        /// <param name="inviteeEmailGuid">The email GUID of the recipient</param>
        /// <returns>whether email was successfully sent or not</returns>
        private bool SendInviteEmail(string invitingUserFullName, string inviteeEmailAddress, string inviteeFullName, string inviteeEmailGuid,string customMessage)
        {
            // Stays false when sending is switched off by configuration or when any step throws.
            bool bRetVal = false;

            try
            {
                // If we're not supposed to send emails from this server (e.g. from UAT), just return
                if (!(Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_GUID_PASSWORD_UPDATE_PAGE))))
                    return bRetVal;

                // Means that email was enabled
                string sbodyMessage = @"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.0 Transitional//EN'>               
                <html>
					<head>
						<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" />
						<title>Foundations - Invite Colleagues</title>
					</head>
					<body>
						<div style=""border: solid 1px #C0E0F9; width: 600px; font-size: 14px; font-family: Helvetica, Arial, 'Lucida Sans'"">
							<div style=""padding: 10px;"">
								<div style=""font-size: 18px; color: #1F75CC; font-weight: bold; border-bottom: dotted 1px #BBC0F0; padding-bottom: 8px;"">
									You're Invited to Foundations
								</div>
								<p>Dear {0},</p>
								<p>Here is a quick note about <a href='http://www.vendor.example'>Foundations from ValtaTo</a>.</p>
								<p>{1}</p>
								<p><strong><a href=""{2}"">Register and join Foundations</a></strong></p>
								<p>Thank you.</p>
								<p>{3}</p>
								<p style=""font-size: 12px; color: #706666; margin-bottom: 0;"">
									Note: This email was automatically generated. Please do not respond to this email address.
								</p>
							</div>
						</div>
					</body>
                </html>";
                // Fills the template in order: {0} is the HTML-encoded invitee name, {1} is the
                // HTML-encoded custom message with its line breaks converted, {2} is the
                // configured INVITE_URL plus the register route with a URL-encoded refid, and {3}
                // is the HTML-encoded inviter name. Both callers pass the email address as
                // inviteeEmailGuid, so the refid carries that address.
                sbodyMessage = string.Format(sbodyMessage, Helper.Encode(inviteeFullName, Helper.EncodeType.Html), Helper.ConvertBreaks(Helper.Encode(customMessage, Helper.EncodeType.Html)), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_URL) + "/ux/index.html#register?refid=" + Helper.Encode(inviteeEmailGuid, Helper.EncodeType.Url),Helper.Encode(invitingUserFullName, Helper.EncodeType.Html));
                SendEmail dotNetEmail = new SendEmail();
                dotNetEmail.SmtpServerName = Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_SMTP_SERVER);
                // Convert.ToInt32 throws if the port setting is missing or not numeric; the catch
                // below turns that into a false result.
                dotNetEmail.SmtpServerPort = System.Convert.ToInt32(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_SMTP_SERVER_PORT));
                dotNetEmail.AppSmtpClient.Credentials = new System.Net.NetworkCredential(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_SMTP_USER_NAME), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_SMTP_USER_PASSWORD));
                dotNetEmail.AppSmtpClient.EnableSsl = Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_SMTP_SERVER_SSL));
                dotNetEmail.FromEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_FROM_EMAIL_ADDRESS), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_FROM_EMAIL_ADDRESS_DISPLAY_NAME));

                TracerHelper.Info("Attempt to send Invite:", "Platform", "SendInviteEmail");
                // When this setting is on, every invite goes to the configured test account
                // instead of the invitee. The subject and body still name the real invitee.
                if (Helper.ConvertToBool(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_SEND_ALL_TO_TEST_ACCOUNT)))
                {
                    TracerHelper.Info("Invite was sent to Test account", "Platform", "SendInviteEmail");
                    dotNetEmail.ToEmailAddress = new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_TEST_ACCOUNT), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_TEST_ACCOUNT_DISPLAY_NAME));
                }
                else
                {
                    TracerHelper.Info("Invite was sent to " + inviteeEmailAddress, "Platform", "SendInviteEmail");
                    dotNetEmail.ToEmailAddress = new MailAddress(inviteeEmailAddress, inviteeFullName);
                }

                // The configured admin address receives a blind copy of every invite, including
                // those redirected to the test account.
                MailAddressCollection bccAddresses = new MailAddressCollection();
                bccAddresses.Add(new MailAddress(Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_ADMIN_EMAIL_ADDRESS), Helper.GetNodeConfigurationAppSetting(Helper.AppSetting.INVITE_ADMIN_EMAIL_ADDRESS_DISPLAY_NAME)));
                dotNetEmail.BccEmailAddresses = bccAddresses;
                dotNetEmail.Subject = "Foundations - Invite from " + invitingUserFullName;
                dotNetEmail.Body = sbodyMessage.ToString();
                // The message is handed to AsyncSend. Only exceptions thrown before or during this
                // call are caught below.
                dotNetEmail.AsyncSend(dotNetEmail);

                // True means the send was started without an exception, not that delivery was
                // confirmed.
                bRetVal = true;
            }
            catch (Exception e)
            {
                // An email failure should still be reported back to the caller. This way, the DB changes still succeed in the database. Data is there.  Good.
                // If the email fails, they user can report it or re-send. So it shouldn't be a bad experience
                // we don't want to bubble up the SendMail exception and have the whole transaction be undone
                ErrorHandler.AppHandleError(e, "-send-invitee-email-", "", "");
            }

            return bRetVal;
        }

        /// <summary>
        /// Sets the stored status for the invitee with this email address. It returns false instead
        /// of throwing on any error, so callers can ignore the outcome.
        /// </summary>
        public bool UpdateInviteeStatus(string emailAddress, string inviteeStatus)
        {
            bool bRetVal = false;

            try
            {
                InviteDAL inviteeDAL = new InviteDAL();
                inviteeDAL.UpdateInviteeStatus(emailAddress, inviteeStatus);

                bRetVal = true;
            }
            catch (Exception e)
            {
                // Don't let this fail whatever the main operation was. 
                ErrorHandler.AppHandleError(e, "-nouser-update-invitee-status", "", "");
            }

            return bRetVal;
        }
        #endregion
		

	    #region Validation_err_message_hints
        /// <summary>
        /// Maps error codes to user-facing hint text; ERR_UNABLE_TO_SEND_INVITE is the only entry.
        /// </summary>
        public static Dictionary<string, string> Validation_err_message_hints = new Dictionary<string, string>
        {            
            {ERR_UNABLE_TO_SEND_INVITE,"Unable to send invite"},
		};
		#endregion
		
    }
}
