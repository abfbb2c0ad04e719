namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The base of the business layer's answers: the outcome of the operation.
    /// </summary>
    public class ServiceResponse
    {
        public MessageStatus Status { get; set; } = new MessageStatus();
    }
}
