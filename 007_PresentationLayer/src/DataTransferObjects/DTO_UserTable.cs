using System;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A row of Users as the user management screens list it.
    /// </summary>
    public class DTO_UserTable
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string EmailGuid { get; set; }
        public int UserTypeId { get; set; }
        public int UserStatus { get; set; }
        public int RoleId { get; set; }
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
        public DisplayMode? DisplayMode { get; set; }
        public bool AllowUserProxy { get; set; }
        public bool AllowDataExport { get; set; }
        public bool AllowPatientLookup { get; set; }
        public bool AllowDataFix { get; set; }
        public bool AllowUserNote { get; set; }
        public bool AllowActivePanel { get; set; }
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
    }
}
