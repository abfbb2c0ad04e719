using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_RunAdminTool
    {
        public DataSet AdminToolResults { get; set; }
        public List<object> dataSet { get; set; } = new List<object>();
        public string displayMessage { get; set; }
        public bool InvalidationSuccess { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
