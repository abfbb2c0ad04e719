/*
 * Request that updates a role attribute's implicit-filter flag; roleId is a string here.
 */
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_UpdateRoleAttribute:ApiDTO
    {
        public string roleId { get; set; }
        public int pId { get; set; }
        public bool IsImplictFilter { get; set; }
    }
}
