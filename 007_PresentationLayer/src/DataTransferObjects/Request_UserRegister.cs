using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Request_UserRegister
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public string ReenterPassword { get; set; }
        public int RoleId { get; set; }
        public string DomainSlashUserid { get; set; }
        public string NationalProviderID { get; set; }
        public string OrganizationName { get; set; }
        public string SiteCode { get; set; }
        public bool ReCaptchaVerified { get; set; }
        public bool AgreeTOS { get; set; }
        public Authentication authSource { get; set; }
    }
}
