/*
 * Bundles three lookup lists: leave statuses, vacation types and visual units. The constructor
 * creates each one empty, so none is null and they can be filled in any order.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_Settings : ApiDTO
    {
        public List<LeaveManagerApiDTO_LeaveStatus> LeaveStatusList { get; set; }
        public List<LeaveManagerApiDTO_VacationType> VacationTypes { get; set; }
        public List<DTO_VisualUnit> VisualUnits { get; set; }

        public LeaveManagerApiDTO_Settings()
        {
            LeaveStatusList = new List<LeaveManagerApiDTO_LeaveStatus>();
            VacationTypes = new List<LeaveManagerApiDTO_VacationType>();
            VisualUnits = new List<DTO_VisualUnit>();
        }

    }
}
