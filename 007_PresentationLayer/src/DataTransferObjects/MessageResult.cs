using static ValtaTo.Utilities.Helper;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// One message of an answer: the field or area it is about, the text, its status and further detail.
    /// </summary>
    public class MessageResult
    {
        public string FieldType { get; set; }
        public string Message { get; set; }
        public Status HelpMessage { get; set; }
        public string Details { get; set; }

        /// <summary>
        /// A result that found nothing wrong (a validation's answer when it passes).
        /// </summary>
        public MessageResult()
        {
            HelpMessage = Status.SUCCESS;
        }

        public MessageResult(string fieldType, string message, Status helpMessage = Status.Informational, string details = "")
        {
            FieldType = fieldType;
            Message = message;
            HelpMessage = helpMessage;
            Details = details;
        }
    }
}
