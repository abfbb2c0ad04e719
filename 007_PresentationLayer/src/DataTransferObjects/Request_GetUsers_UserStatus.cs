namespace ValtaTo.DataTransferObjects
{
    public class Request_GetUsers_UserStatus
    {
        public string UserStatus { get; set; }
    }
}
