namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A message to support from the public contact form.
    /// </summary>
    public class Request_ContactSupport
    {
        public string FullName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Organization { get; set; }
        public string Message { get; set; }
    }
}
