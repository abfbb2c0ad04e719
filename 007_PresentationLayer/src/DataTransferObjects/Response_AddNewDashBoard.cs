using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_AddNewDashBoard : ServiceResponse
    {
        public string _status { get; set; }
        public string DashBoardGuid { get; set; }
        public int DashBoardId { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
