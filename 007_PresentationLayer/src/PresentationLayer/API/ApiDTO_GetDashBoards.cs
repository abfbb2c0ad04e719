/*
 * Dashboard list response; currentDashBoardId starts at -1 and dashBoards starts null, so callers
 * must check it before use.
 */
using System.Collections.Generic;
using ValtaTo.DataTransferObjects;
using ValtaTo.CommonPlatform;

namespace ValtaTo.PresentationLayer
{
    public class APIDTO_GetDashBoards : ApiDTO
    {
        public int currentDashBoardId { get; set; }
        public List<DTO_DashBoard> dashBoards { get; set; }
        public APIDTO_GetDashBoards()
        {
            currentDashBoardId = -1;
            dashBoards = null;
        }
    }
}
