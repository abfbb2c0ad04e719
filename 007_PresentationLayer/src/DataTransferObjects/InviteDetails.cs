namespace ValtaTo.DataTransferObjects
{
    public class InviteDetails
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
    }
}
