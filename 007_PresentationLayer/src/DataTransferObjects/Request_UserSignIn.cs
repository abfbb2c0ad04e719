using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A sign-in: the e-mail and password, or the identity an outside provider vouched for (authSource).
    /// </summary>
    public class Request_UserSignIn
    {
        public Authentication authSource { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string secId { get; set; }
        public string samAccountName { get; set; }
    }
}
