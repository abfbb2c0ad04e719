namespace ValtaTo.DataTransferObjects
{
    public class Response_ChangeSettingsEmailNotifications : ServiceResponse
    {
    }
}
