using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.BusinessLayer
{
    /// <summary>
    /// The public contact form: messages to support, checked field by field and recorded.
    /// </summary>
    public class ContactSupportBL
    {
        public static void Initialize()
        {
            ContactSupportDAL.Initialize();
        }

        public static Response_ContactSupport AddContactSupport(Request_ContactSupport request)
        {
            Response_ContactSupport response = new Response_ContactSupport();
            var faults = response.Status.MessageResults;
            if (string.IsNullOrWhiteSpace(request.FullName) || request.FullName.Length > 100)
                faults["FullName"] = new MessageResult("FullName", "Please enter your name (at most 100 characters).", Status.FAILURE, string.Empty);
            if (string.IsNullOrWhiteSpace(request.EmailAddress) || request.EmailAddress.Length > 100
                || !Regex.IsMatch(request.EmailAddress.Trim(), @"^[\w\'\.=-]+@[\w\.-]+\.[\w]{2,4}$"))
                faults["EmailAddress"] = new MessageResult("EmailAddress", "Invalid email address format. Allowed format: name@company.domain", Status.FAILURE, string.Empty);
            if (request.PhoneNumber != null && request.PhoneNumber.Length > 30)
                faults["PhoneNumber"] = new MessageResult("PhoneNumber", "The phone number can have at most 30 characters.", Status.FAILURE, string.Empty);
            if (request.Organization != null && request.Organization.Length > 100)
                faults["Organization"] = new MessageResult("Organization", "The organization can have at most 100 characters.", Status.FAILURE, string.Empty);
            if (string.IsNullOrWhiteSpace(request.Message))
                faults["SupportMessage"] = new MessageResult("SupportMessage", "Please enter a message.", Status.FAILURE, string.Empty);
            if (faults.Count > 0)
            {
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
                return response;
            }
            try
            {
                ContactSupportDAL.AddContactSupport(request);
                response.Status.OperationStatus = MessageStatus.StatusType.Success;
            }
            catch (Exception ex)
            {
                ErrorHandler.AppHandleError(ex, "-contact-support-", "", "");
                response.Status.OperationStatus = MessageStatus.StatusType.Failure;
            }
            return response;
        }
    }
}
