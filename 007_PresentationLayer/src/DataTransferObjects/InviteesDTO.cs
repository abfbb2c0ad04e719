using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// People to invite, and the message to send them.
    /// </summary>
    public class InviteesDTO
    {
        public List<InviteDetails> invitees { get; set; } = new List<InviteDetails>();
        public string message { get; set; }
    }
}
