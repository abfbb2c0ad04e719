using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class Response_UserConfirmRegistration : ServiceResponse
    {
        public string EmailAddress { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
