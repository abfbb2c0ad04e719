using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// An administrator's change to a user: status, role, provider, attributes and data permissions.
    /// </summary>
    public class DTO_EditUser
    {
        public int UserId_ToEdit { get; set; }
        // an edit approves the user unless it deletes it
        public UserStatus UserNewStatus { get; set; } = UserStatus.ACTIVE;
        public int RoleId { get; set; }
        public int GroupId { get; set; }
        public int ProviderId { get; set; }
        public string NationalProviderID { get; set; }
        public string Comment { get; set; }
        public bool MakePowerUser { get; set; }
        public bool AllowDataExport { get; set; }
        public bool AllowPatientLookup { get; set; }
        public bool AllowDataFix { get; set; }
        public bool AllowUserNote { get; set; }
        public bool AllowActivePanel { get; set; }
        public List<DTO_UserAttribute> Attributes { get; set; } = new List<DTO_UserAttribute>();
    }
}
