using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class Response_UserInitiateResetPassword : ServiceResponse
    {
        public string UserStatus { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
