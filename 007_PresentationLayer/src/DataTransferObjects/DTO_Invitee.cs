using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A person a user invited, and where the invitation stands.
    /// </summary>
    public class DTO_Invitee
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Status { get; set; }
        public DateTime LastInvitedOn { get; set; }
    }
}
