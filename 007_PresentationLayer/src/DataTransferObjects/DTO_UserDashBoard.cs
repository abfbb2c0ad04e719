using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_UserDashBoard
    {
        public DTO_UserDashBoard()
        {
        }

        public DTO_UserDashBoard(DTO_DashBoard dashBoard)
        {
            db = dashBoard;
            AppGUID = dashBoard.AppGUID;
            PrivacyLock = dashBoard.PrivacyLock;
        }

        public string AppGUID { get; set; }
        public DTO_DashBoard db { get; set; }
        public int DisplayOrder { get; set; }
        public DashBoardShareType HowShared { get; set; }
        public DateTime? LastAccessedOn { get; set; }
        public PrivacyLock PrivacyLock { get; set; }
        public int SharedBy { get; set; }
        public DateTime SharedOn { get; set; }
        public int userId { get; set; }
    }
}
