using System.Collections.Generic;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// The outcome of an operation: its status and code, its result message or error, and the messages by field.
    /// </summary>
    public class MessageStatus
    {
        // The callers write one outcome in several spellings (set as Success, read as SUCCESS or VALID): each spelling is the same value.
        public enum StatusType
        {
            None,
            Success,
            OK = Success,
            success = Success,
            SUCCESS = Success,
            Successful = Success,
            VALID = Success,
            info,
            Error,
            ERROR = Error,
            Fail,
            Failed = Fail,
            Failure = Fail,
            Forbidden,
            AccessDeniedFailure
        }

        public enum StatusCode
        {
            None,
            BadRequest,
            Unauthorized,
            OperationAborted
        }

        public StatusType OperationStatus { get; set; }
        public StatusCode OperationCode { get; set; }
        public OperationResult OperationResult { get; set; } = new OperationResult();
        public Dictionary<string, MessageResult> MessageResults { get; set; } = new Dictionary<string, MessageResult>();
        public long ServerTimeinMillsecs { get; set; }
    }

    public class OperationResult
    {
        public string Message { get; set; }
        public Error Error { get; set; }
    }

    public class Error
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
