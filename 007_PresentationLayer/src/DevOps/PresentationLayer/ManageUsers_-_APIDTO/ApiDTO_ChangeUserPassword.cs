using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    // request data for password update for a user
    public class ApiDTO_ChangeUserPasswordReq : ApiDTO
    {
        public string emailAddress { get; set; }

        public string password { get; set; }

        public string reenterPassword { get; set; }

        public bool ForceUserToChangePassword { get; set; }

        /// <summary>
        /// All text fields start empty and ForceUserToChangePassword starts false.
        /// </summary>
        public ApiDTO_ChangeUserPasswordReq()
        {
            emailAddress = string.Empty;
            password = string.Empty;
            reenterPassword = string.Empty;
            ForceUserToChangePassword = false;
        }
    }

    /// <summary>
    /// Adds nothing to ApiDTO_Bool, like the response type below.
    /// </summary>
    public class ApiDTO_ChangeUserPassword : ApiDTO_Bool
    {
        public ApiDTO_ChangeUserPassword() : base() { }
    }

    // return true if password has been updated for a user
    public class ApiDTO_ChangeUserPasswordRes : ApiDTO_Bool
    {
        public ApiDTO_ChangeUserPasswordRes() : base() { }
    }
}
