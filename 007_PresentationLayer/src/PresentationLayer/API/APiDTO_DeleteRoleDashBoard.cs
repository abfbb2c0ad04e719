/*
 * Request naming the role and dashboard whose link is to be removed.
 */
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_DeleteRoleDashBoard : ApiDTO
    {
        public int roleId { get; set; }
        public int dashBoardId { get; set; }
    }
}
