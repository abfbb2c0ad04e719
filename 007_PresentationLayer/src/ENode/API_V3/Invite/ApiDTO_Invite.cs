using System;
using ValtaTo.CommonPlatform;
using ValtaTo.DataTransferObjects;

namespace ValtaTo.PresentationLayer.Controllers.API_V3
{
    /// <summary>
    /// A person the user invited, as the invitations screen lists it.
    /// </summary>
    public class ApiDTO_Invite : ApiDTO
    {
        public ApiDTO_Invite()
        {
        }

        public ApiDTO_Invite(DTO_Invitee invitee)
        {
            Id = invitee.Id;
            FirstName = invitee.FirstName;
            LastName = invitee.LastName;
            EmailAddress = invitee.EmailAddress;
            Status = invitee.Status;
            LastInvitedOn = invitee.LastInvitedOn;
        }

        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Status { get; set; }
        public DateTime LastInvitedOn { get; set; }
    }

    /// <summary>
    /// An invitation to send again, with its message.
    /// </summary>
    public class ApiDTO_ReInviteReq : ApiDTO
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string EmailMessage { get; set; }
    }
}
