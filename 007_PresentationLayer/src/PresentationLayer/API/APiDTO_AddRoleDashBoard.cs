/*
 * Request and result for linking a dashboard to a role; Dashboardadded reports the outcome.
 */
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_AddRoleDashBoard:ApiDTO
    {
        public int roleId { get; set; }
        public int dashBoardId { get; set; }
        public bool Dashboardadded { get; set; }
    }
}
