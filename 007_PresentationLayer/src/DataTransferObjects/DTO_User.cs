using System;
using System.Collections.Generic;
using System.Linq;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A user of the platform: account, status, role, the privileges and attributes that come with them,
    /// preferences, and the user taken over while proxying.
    /// </summary>
    public class DTO_User
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string EmailGuid { get; set; }
        public UserType UserTypeNum { get; set; } = UserType.User;
        public UserStatus UserStatusId { get; set; }
        public int RoleId { get; set; }
        public DTO_Role PrimaryRole { get; set; }
        public string OrganizationName { get; set; }
        public string NationalProviderID { get; set; }
        public int ProviderId { get; set; }
        public string Location { get; set; }
        public string DomainSlashUserid { get; set; }
        public string ExternalUserEmail { get; set; }
        public string ExternalUserId { get; set; }
        public string secId { get; set; }
        public string samAccountName { get; set; }
        public bool ForceUserToChangePassword { get; set; }
        public DisplayMode DisplayMode { get; set; }
        public bool AllowUserProxy { get; set; }
        public bool AllowDataExport { get; set; }
        public bool AllowPatientLookup { get; set; }
        public bool AllowDataFix { get; set; }
        public bool AllowUserNote { get; set; }
        public bool AllowActivePanel { get; set; }
        public bool ReleasePopupShown { get; set; }
        public string engineversion { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ConfirmedOn { get; set; }
        public DateTime? ApprovedOn { get; set; }
        public string ApprovedComment { get; set; }
        public DateTime? RejectedOn { get; set; }
        public string RejectedComment { get; set; }
        public DateTime? DeletedOn { get; set; }
        public string DeletedComment { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public DateTime? LastSignInOn { get; set; }
        public DateTime? LastNotificationVisitOn { get; set; }
        public DateTime? LockedTime { get; set; }
        public Dictionary<string, List<string>> personalizationInfo { get; set; }
        public DTO_UserPreference userprefs { get; set; }

        /// <summary>
        /// The operations the user's roles allow.
        /// </summary>
        public List<HLOperation> Privileges { get; set; } = new List<HLOperation>();

        /// <summary>
        /// The metadata attributes the user has (site, provider, location, …).
        /// </summary>
        public List<DTO_UserAttribute> UserAttributes { get; set; } = new List<DTO_UserAttribute>();

        /// <summary>
        /// False when this is the user that a proxying user acts as.
        /// </summary>
        public bool trueUser { get; set; } = true;

        /// <summary>
        /// The name of the user who proxies as this one, when proxying.
        /// </summary>
        public string proxyMasterUserName { get; set; }

        private DTO_User proxyUser;

        public bool IsFeatureAllowed(HLOperation operation)
        {
            return Privileges.Contains(operation);
        }

        public List<string> AvailableFeatureAccess()
        {
            return Privileges.Select(privilege => privilege.ToString()).ToList();
        }

        /// <summary>
        /// The user's attributes, or those of one metadata field.
        /// </summary>
        public List<DTO_UserAttribute> GetUserAttributes(int metaDataId = -1)
        {
            return metaDataId < 0 ? UserAttributes : UserAttributes.Where(attribute => attribute.MetaDataId == metaDataId).ToList();
        }

        public bool IsProxyMode()
        {
            return proxyUser != null;
        }

        public DTO_User GetProxyUser()
        {
            return proxyUser;
        }

        public void SetProxyUser(DTO_User user)
        {
            if (user != null)
                user.proxyMasterUserName = FullName;
            proxyUser = user;
        }

        public void ClearProxyUser()
        {
            proxyUser = null;
        }
    }
}
