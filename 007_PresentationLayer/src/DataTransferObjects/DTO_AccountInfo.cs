using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user's own account settings, as the profile page sends them.
    /// </summary>
    public class DTO_AccountInfo
    {
        public string name { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public bool isExternalEmail { get; set; }
        public string OrganizationName { get; set; }
        public string NationalProviderID { get; set; }
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
        public string ReenterPassword { get; set; }
        public bool ForceUserToChangePassword { get; set; }
        public bool emailSummaryReport { get; set; }
        public bool emailNewNotes { get; set; }
        public bool emailNewDictValues { get; set; }
        public bool emailListenerActivity { get; set; }
        public bool engine { get; set; }
        public List<DTO_UserAttribute> UserAttributes { get; set; }
        public DisplayMode DisplayMode { get; set; }
    }
}
