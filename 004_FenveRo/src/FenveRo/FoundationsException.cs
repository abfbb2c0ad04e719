using System;
using System.Net;

namespace ValtaTo.Utilities
{
    /// <summary>
    /// An error the platform reports to its caller: its HTTP status, message and hints travel in Data
    /// ("HttpStatusCode", "hints", "suppressEmail"), where the error handler and the API response read them.
    /// </summary>
    public class FoundationsException : Exception
    {
        public FoundationsException(HttpStatusCode statusCode, string message, string hints, Exception innerException)
            : base(message, innerException)
        {
            SetData(statusCode, hints, false);
        }

        public FoundationsException(HttpStatusCode statusCode, string message, string hints, bool suppressEmail = false)
            : base(message)
        {
            SetData(statusCode, hints, suppressEmail);
        }

        /// <summary>
        /// An error with a hint for each fault (the messages of a failed validation, say).
        /// </summary>
        public FoundationsException(HttpStatusCode statusCode, string message, System.Collections.Generic.List<string> hints, bool suppressEmail = false)
            : base(message)
        {
            SetData(statusCode, hints, suppressEmail);
        }

        public FoundationsException(string message, string hints = null, bool suppressEmail = false)
            : this(HttpStatusCode.InternalServerError, message, hints, suppressEmail)
        {
        }

        private void SetData(HttpStatusCode statusCode, object hints, bool suppressEmail)
        {
            Data["HttpStatusCode"] = statusCode;
            Data["hints"] = hints;
            Data["suppressEmail"] = suppressEmail;
        }
    }
}
