using System;

namespace LanriLio.Network
{
    /// <summary>
    /// Provides data for the event raised when a client is closed.
    /// </summary>
    [Serializable]
    internal sealed class ClientClosedEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the message and reason code as given; neither is checked, so a null message is
        /// kept as null.
        /// </summary>
        public ClientClosedEventArgs(string message, ReasonCode code)
        {
            Message = message;
            Code = code;
        }

        /// <summary>
        /// Gets the message of the event.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Gets the reason code of the event.
        /// </summary>
        public ReasonCode Code { get; }
    }
}
