/*
 * Describes automated test runs over reports. AutoTestApiDTO_AutoTest is both the run request and
 * its summary: it names the users, scope and roles to test and whether drill-throughs are
 * included, and it returns counts plus lists of failed, successful and incomplete reports. Each
 * report entry is an AutoTestApiDTO_Report, and the run row itself is an AutoTestApiDTO_RunDetail.
 * AutoTestApiDTO_RunReportMapping records one report's status, timing and error inside a run, and
 * AutoTestApiDTO_autoTestVU pairs a visual unit id with a dashboard id.
 */
using ValtaTo.Utilities;
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class AutoTestApiDTO_AutoTest : ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public int RunId { get; set; }
        public string RunName { get; set; }
        public List<int> SelectedUsers { get; set; }
        public Helper.ScopeType ScopeId { get; set; }
        public List<int> RoleIds { get; set; }
        public bool IsRunDrillThru { get; set; }
        /// <summary>
        /// The four counters are separate values; nothing in this type keeps TotalReports equal to
        /// the sum of the others.
        /// </summary>
        public int TotalReportsFailed { get; set; }
        public int TotalReports { get; set; }
        public int TotalReportsSuccess { get; set; }
        public int TotalReportsInProgress { get; set; }
        public List<AutoTestApiDTO_Report> FailedReports { get; set; }
        public List<AutoTestApiDTO_Report> SuccessReports { get; set; }
        public List<AutoTestApiDTO_Report> InCompleteReports { get; set; }
        public AutoTestApiDTO_RunDetail RunDetail { get; set; }
        public bool IsForceLogging { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Only the input lists, RunDetail and RunName get values here; FailedReports,
        /// SuccessReports and InCompleteReports stay null until filled, so readers must check them
        /// before iterating.
        /// </summary>
        public AutoTestApiDTO_AutoTest()
        {
            this.SelectedUsers = new List<int>();
            this.RunDetail = new AutoTestApiDTO_RunDetail();
            this.RoleIds = new List<int>();
            this.RunName = string.Empty;
        }
        #endregion
        #region Methods
        #endregion
    }

    public class AutoTestApiDTO_Report : ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public int VisualUnitId { get; set; }
        public string VisualUnitName { get; set; }
        public int WorkspaceId { get; set; }
        public string ErrorMessage { get; set; }
        #endregion
        #region Constructors
        public AutoTestApiDTO_Report()
        {
            // -1 is the default before a visual unit is assigned; WorkspaceId stays 0 and the text
            // members null.
            this.VisualUnitId = -1;
        }
        #endregion
        #region Methods
        #endregion
    }

    public class AutoTestApiDTO_RunDetail : ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public int _key { get; set; }
        public string Guid { get; set; }
        public string RunName { get; set; }
        public int fk_userId { get; set; }
        public DateTime ts_start { get; set; }
        /// <summary>
        /// ts_end is nullable while ts_start is not, so a run record can exist with no end time.
        /// </summary>
        public DateTime? ts_end { get; set; }
        public int fk_statusId { get; set; }
        public int fk_scopeId { get; set; }
        #endregion
        #region Constructors
        #endregion
        #region Methods
        #endregion
    }

    public class AutoTestApiDTO_RunReportMapping: ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public int _key { get; set; }
        public int fk_runId { get; set; }
        public int fk_reportId { get; set; }
        public int fk_statusId { get; set; }
        public int fk_userId { get; set; }
        public int fk_drillThruId { get; set; }
        public int fk_runtypeId { get; set; }
        /// <summary>
        /// Both timestamps are nullable here, so a mapping can be stored with neither set;
        /// errormessage stays null unless assigned.
        /// </summary>
        public DateTime? ts_start { get; set; }
        public DateTime? ts_end { get; set; }
        public string errormessage { get; set; }
        #endregion
        #region Constructors
        #endregion
        #region Methods
        #endregion
    }

    public class AutoTestApiDTO_autoTestVU: ApiDTO
    {
        #region Member Variables
        #endregion
        #region Properties
        public int vuId { get; set; }
        public int dashboardId { get; set; } //ChartId
        #endregion
        #region Constructors
        #endregion
        #region Methods
        #endregion
    }
}
