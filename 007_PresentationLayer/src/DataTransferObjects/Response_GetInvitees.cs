using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    public class Response_GetInvitees : ServiceResponse
    {
        public List<DTO_Invitee> Invitees { get; set; } = new List<DTO_Invitee>();
    }
}
