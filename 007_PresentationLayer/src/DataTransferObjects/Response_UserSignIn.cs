using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class Response_UserSignIn : ServiceResponse
    {
        public int Userid { get; set; }
        public string sessioncookie { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
