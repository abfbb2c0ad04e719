/*
 * One vacation type as an id and a label, which default to -1 and an empty string until filled.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_VacationType : ApiDTO
    {
        public int id { get; set; }
        public string Label { get; set; }

        public LeaveManagerApiDTO_VacationType()
        {
            id = -1;
            Label = string.Empty;
        }
    }
}
