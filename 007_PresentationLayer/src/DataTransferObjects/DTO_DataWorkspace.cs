using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DataWorkspace
    {
        public object AdditionalData { get; set; }
        public string AppGUID { get; set; }
        public DTO_User CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Description { get; set; }
        public DTO_User LastUpdatedByUser { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string Name { get; set; }
        public int NumberOfVUs { get; set; }
        public DTO_PrivacyLock Privacy { get; set; }
        public string ProfilePic { get; set; }
        public string rgborname_color { get; set; }
        public List<DTO_Role> RolesForWorkSpace { get; set; } = new List<DTO_Role>();
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public List<DTO_ShareUserInfo> SharedUsersInfo { get; set; } = new List<DTO_ShareUserInfo>();
        public DashBoardShareType ShareType { get; set; }
        public string Type { get; set; }
        public UserType UserTypeNum { get; set; }
        public List<DTO_VisualUnit> VUs { get; set; } = new List<DTO_VisualUnit>();
        public int WorkspaceId { get; set; }
        public string wsid { get; set; }
    }
}
