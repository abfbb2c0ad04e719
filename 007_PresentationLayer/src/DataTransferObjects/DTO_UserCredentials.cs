using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// What sign-in checks of a user: the password's hash and salt, the failed tries since the last success,
    /// and when the account was locked.
    /// </summary>
    public class DTO_UserCredentials
    {
        public int UserId { get; set; }
        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }
        public int FailedSignInCount { get; set; }
        public DateTime? LockedTime { get; set; }
    }
}
