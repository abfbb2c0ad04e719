using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Workspace
    {
        public object additionalData { get; set; }
        public string AppGUID { get; set; }
        public int CreatedByUserId { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Description { get; set; }
        public DTO_User LastUpdatedByUser { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        public string Name { get; set; }
        public int NumberOfVUs { get; set; }
        public int Privacy { get; set; }
        public string profilePic { get; set; }
        public string rgborname_color { get; set; }
        public int SharedRolesCount { get; set; }
        public int SharedUsersCount { get; set; }
        public DashBoardShareType ShareType { get; set; }
        public string type { get; set; }
        public List<DTO_VisualUnit> vus { get; set; } = new List<DTO_VisualUnit>();
        public int WorkspaceId { get; set; }
        public string wsid { get; set; }
    }
}
