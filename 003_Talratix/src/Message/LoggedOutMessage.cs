/*
 * Signals a logout and carries no data. Send publishes a new empty instance on the global message
 * bus, using the implicit public constructor. Subscribe and Unsubscribe add or remove handlers for
 * this message type.
 */
using System;

namespace Talratix.Message
{
    class LoggedOutMessage: IMessage
    {
        #region Static Fields

        public static void Send()
        {
            AppContext.GlobalMessageBus.Publish(new LoggedOutMessage());
        }

        public static void Subscribe(Action<LoggedOutMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<LoggedOutMessage> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }

        #endregion Static Fields

        #region IMessage, Instance Methods

        public void DefaultAction()
        {

        }

        #endregion IMessage, Instance Methods
    }
}
