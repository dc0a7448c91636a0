using System;

namespace NORRIRA.iRTC.Core.Exceptions
{
    /// <summary>
    /// Thrown by the SDK's send methods when they are called while it is not connected.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
