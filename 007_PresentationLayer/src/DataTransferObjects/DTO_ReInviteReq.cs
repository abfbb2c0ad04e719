namespace ValtaTo.DataTransferObjects
{
    public class DTO_ReInviteReq
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string EmailMessage { get; set; }
    }
}
