/*
 * Publishes a connection state, either Connected or Disconnected, on the global message bus. Send
 * wraps the state in a new message. Subscribe and Unsubscribe add or remove handlers for this
 * message type.
 */
using System;

namespace Talratix.Message
{
    class SessionProxyConnectionStateMessage: IMessage
    {
        #region Properties

        /// <summary>
        /// Only these two states exist, and no member stands for a connecting or unknown state. The
        /// members have no explicit numbers, so Connected is 0 and is the value of default(Status).
        /// </summary>
        public enum Status
        {
            Connected,
            Disconnected
        }
        public Status ConnectionStatus { get; }

        #endregion Properties

        #region Constructor

        private SessionProxyConnectionStateMessage(Status connectionStatus)
        {
            ConnectionStatus = connectionStatus;
        }
        #endregion Constructor

        #region Static Fields

        public static void Send(Status connectionStatus)
        {
            AppContext.GlobalMessageBus.Publish(new SessionProxyConnectionStateMessage(connectionStatus));
        }

        public static void Subscribe(Action<SessionProxyConnectionStateMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);

        }

        public static void Unsubscribe(Action<SessionProxyConnectionStateMessage> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }

        #endregion Static Fields

        #region Instance Methods

        public void DefaultAction()
        {

        }

        #endregion Instance Methods
    }
}
