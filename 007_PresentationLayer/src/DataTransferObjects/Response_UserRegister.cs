using System.Collections.Generic;
using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    public class Response_UserRegister
    {
        public MessageStatus.StatusType OperationStatus { get; set; }
        public UserStatus UserStatus { get; set; }
        public int UserId { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
