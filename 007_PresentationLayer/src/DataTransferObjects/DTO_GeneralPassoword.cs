using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A password change by the user: the old password, the new one twice; the answer's messages.
    /// </summary>
    public class DTO_GeneralPassoword
    {
        public string oldPassword { get; set; }
        public string newPassword { get; set; }
        public string ReenterPassword { get; set; }
        public bool ForceUserToChangePassword { get; set; }
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
