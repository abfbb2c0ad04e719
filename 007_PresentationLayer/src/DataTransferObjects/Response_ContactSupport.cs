using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The answer to a contact form: its status, with the faults by field in Status.MessageResults.
    /// </summary>
    public class Response_ContactSupport : ServiceResponse
    {
        public List<MessageResult> MessageResults { get; set; } = new List<MessageResult>();
    }
}
