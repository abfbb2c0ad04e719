using System;
using System.Collections.Generic;
using System.Data;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_AutoTest
    {
        public List<DTO_Report> FailedReports { get; set; } = new List<DTO_Report>();
        public List<DTO_Report> InCompleteReports { get; set; } = new List<DTO_Report>();
        public bool IsForceLogging { get; set; }
        public bool IsRunDrillThru { get; set; }
        public List<int> RoleIds { get; set; } = new List<int>();
        public DTO_RunDetail RunDetail { get; set; }
        public int RunId { get; set; }
        public string RunName { get; set; }
        public ScopeType ScopeId { get; set; }
        public List<int> SelectedUsers { get; set; } = new List<int>();
        public List<DTO_Report> SuccessReports { get; set; } = new List<DTO_Report>();
        public int TotalReports { get; set; }
        public int TotalReportsFailed { get; set; }
        public int TotalReportsInProgress { get; set; }
        public int TotalReportsSuccess { get; set; }
    }
}
