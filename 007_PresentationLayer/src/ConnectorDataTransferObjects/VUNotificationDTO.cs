/*
 * Notification payload pairing a user id with a viewer type.
 */
namespace ValtaTo.DataTransferObjects
{
    public class VUNotificationApiDTO : ValtaTo.CommonPlatform.ApiDTO
    {
        public int UserId { get; set; }
        public int ViewerType { get; set; }

    }
}
