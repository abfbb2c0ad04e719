/*
 * Request naming the role and the attribute id to remove.
 */
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class ApiDTO_DeleteRoleAttribute : ApiDTO
    {
        public int roleId { get; set; }
        public int pID { get; set; }

    }
}
