/*
 * Returns the logged-in user's notifications from API/v3/Notifications/my. GetNotification loads
 * the user's notification records through NotificationBL_New by user id. It copies six fields of
 * each record into a NotificationApiDTO, keeping the order the business layer returned. OPTIONS on
 * the same route only adds headers.
 */
using ValtaTo.BusinessLayer;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;
using ValtaTo.PresentationLayer.ControllerHelpers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;


namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    [ApiController]
    [Microsoft.AspNetCore.Mvc.Route("API/v3/Notifications")]
    public class NotificationsController: ControllerBase
    {

        [HttpOptions]
        [Microsoft.AspNetCore.Mvc.Route("my")]
        public IActionResult GetNotificationOption()
        {
            OptionsHeaderProvider.addOptionHeadersToResponse(this.HttpContext);
            return new EmptyResult();
        }
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("my")]
        [Consumes("application/json")]
        [RequiresAuthentication]
        [AuditThisAPICall]
        public List<NotificationApiDTO> GetNotification()
        {
            var response = new List<NotificationApiDTO>();
            DTO_User loggedinuser = ControllerHelper.GetLoggedInUser(Request);
            
            List<DTO_DataNotification> notifications = new List<DTO_DataNotification>();
            // The result is enumerated without a null check, so this relies on GetNotificationsEf6
            // returning a list. An empty list yields an empty JSON array.
            notifications = NotificationBL_New.GetNotificationsEf6(loggedinuser.Id);

            foreach (var notification in notifications) 
            {
                // Only these six fields are exposed, and any other field on the record stays out
                // of the response.
                NotificationApiDTO result = new NotificationApiDTO();
                result.Id = notification.Id;
                result.UserId = notification.UserId;
                result.TargetText = notification.TargetText;
                result.DeliveredToUser = notification.DeliveredToUser; 
                result.ReadByUser = notification.ReadByUser;
                result.CreatedOn= notification.CreatedOn;
                response.Add(result);
            }
            return response;
        }
    }
}
