/*
 * Signals a successful login and carries no data. Send publishes a new empty instance on the
 * global message bus, using the implicit public constructor. Subscribe and Unsubscribe add or
 * remove handlers for this message type.
 */
using System;

namespace Talratix.Message
{
    class LoginSuccessfulMessage: IMessage
    {
        #region Static Fields

        public static void Send()
        {
            AppContext.GlobalMessageBus.Publish(new LoginSuccessfulMessage());
        }

        public static void Subscribe(Action<LoginSuccessfulMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<LoginSuccessfulMessage> handler)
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
