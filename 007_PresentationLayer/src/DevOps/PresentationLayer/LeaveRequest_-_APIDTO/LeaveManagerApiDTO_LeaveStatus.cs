/*
 * Describes one leave status with a colour and label, the form types it shows on and a list of
 * integer states. The constructor sets id to -1, the strings to empty and both lists to empty.
 */
using ValtaTo.CommonPlatform;
using ValtaTo.Utilities;
using System.Collections.Generic;

namespace ValtaTo.PresentationLayer
{
    public class LeaveManagerApiDTO_LeaveStatus : ApiDTO
    {
        public int id { get; set; }
        public string Status { get; set; }
        public List<string> ShowOnFormType { get; set; }
        public string Color { get; set; }
        public string Label { get; set; }

        public List<int> Showifinstate { get; set; }

        public LeaveManagerApiDTO_LeaveStatus()
        {
            id = -1;
            Status = string.Empty;
            ShowOnFormType = new List<string>();
            Color = string.Empty;
            Label = string.Empty;
            Showifinstate = new List<int>();
        }
    }
}
