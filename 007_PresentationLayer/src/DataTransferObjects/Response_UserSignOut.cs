using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class Response_UserSignOut : ServiceResponse
    {
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
