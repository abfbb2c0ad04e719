using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_DashBoard
    {
        public object addtionalData { get; set; }
        public string AppGUID { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime CreatedOn { get; set; }
        public string DashBoardGuid { get; set; }
        public int DashBoardId { get; set; }
        public DashboardType dashboardType { get; set; }
        public string Description { get; set; }
        public int LastUpdatedByUserId { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string Name { get; set; }
        public int numberofVU { get; set; }
        public PrivacyLock PrivacyLock { get; set; }
        public string profilePic { get; set; }
        public string rgborname_color { get; set; }
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public DashBoardShareType ShareType { get; set; }

        /// <summary>
        /// The users the workspace is given to in the way given (shared with them, by default).
        /// </summary>
        public List<DTO_ShareUserInfo> GetUserShare_List(DashBoardShareType shareType = DashBoardShareType.SHARE)
        {
            return ValtaTo.DataLayer.UserDashBoardDAL.GetUsers_Share(DashBoardId, shareType);
        }
    }
}
