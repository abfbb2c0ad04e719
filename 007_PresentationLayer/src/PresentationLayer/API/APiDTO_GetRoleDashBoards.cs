/*
 * Role dashboards response; the constructor starts the data string empty and the count at zero,
 * and the details object stays null until assigned.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;


namespace ValtaTo.PresentationLayer
{
    public class APiDTO_GetRoleDashBoards:ApiDTO
    {
        public string roleDashBoardsData { get; set; }
        public int roleDashBoardsCount { get; set; }

        public DTO_RoleDashBoardsDetails dTO_RoleDashBoardsDetails { get; set; }
        public APiDTO_GetRoleDashBoards()
        {
            this.roleDashBoardsData = string.Empty;
            this.roleDashBoardsCount = 0;
        }
    }
}
