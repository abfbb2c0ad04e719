using System;

namespace ValtaTo.DataTransferObjects
{
    /// <summary>
    /// A request that the caller's session does not allow.
    /// </summary>
    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}
