namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A new password set through a reset link (the link's user and time ids).
    /// </summary>
    public class Request_UserSetNewPassword
    {
        public string Id { get; set; }
        public string TimeId { get; set; }
        public string Password { get; set; }
        public string ReenterPassword { get; set; }
    }
}
