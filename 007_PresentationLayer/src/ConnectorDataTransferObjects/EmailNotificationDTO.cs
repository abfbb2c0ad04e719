/*
 * Email notification payload with no constructor, so its four strings start null rather than
 * empty.
 */
namespace ValtaTo.DataTransferObjects;
    public class EmailNotificationApiDTO : ValtaTo.CommonPlatform.ApiDTO
    {
    public string EmailSummaryReport { get; set; }
    public string EmailAddress { get; set; }
    public string ExternalUserEmail { get; set; }
    public string ExternalUserId
    {
        get; set;
    }
}
