using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The help requests' report, its details and the Ask For Help workspace it is on.
    /// </summary>
    public class HelpRequestVUDetails
    {
        public DTO_VisualUnit vu { get; set; }
        public List<DTO_VisualUnitDetail> vude { get; set; }
        public DTO_DashBoard afhDashboardetail { get; set; }
    }
}
