/*
 * Signals an event that carries no data. Send publishes a new empty instance on the global message
 * bus, and Subscribe and Unsubscribe add or remove handlers for this type there. Send builds each
 * instance with the implicit public constructor.
 */
using System;

namespace Talratix.Message
{
    class CircleUpdatedMessage: IMessage
    {
        #region Static Fields

        public static void Send()
        {
            AppContext.GlobalMessageBus.Publish(new CircleUpdatedMessage());
        }

        public static void Subscribe(Action<CircleUpdatedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<CircleUpdatedMessage> handler)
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
