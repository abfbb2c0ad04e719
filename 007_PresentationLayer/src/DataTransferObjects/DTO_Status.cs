using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class DTO_Status
    {
        public string status { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
