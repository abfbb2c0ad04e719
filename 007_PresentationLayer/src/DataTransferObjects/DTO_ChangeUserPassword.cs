namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A password an administrator sets for a user.
    /// </summary>
    public class DTO_ChangeUserPassword
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string ReenterPassword { get; set; }
        public bool ForceUserToChangePassword { get; set; }
    }
}
