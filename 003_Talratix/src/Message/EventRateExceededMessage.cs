/*
 * Carries a HomeObjectKey across the global message bus. Send wraps the key in a new message and
 * publishes it. Subscribe and Unsubscribe add or remove handlers for this message type.
 */
using System;

namespace Talratix.Message
{
    class EventRateExceededMessage: IMessage
    {
        /// <summary>
        /// This is a readonly field rather than a property. The constructor sets it once.
        /// </summary>
        public readonly HomeObjectKey Key;

        private EventRateExceededMessage(HomeObjectKey key)
        {
            Key = key;
        }

        public static void Send(HomeObjectKey key)
        {
            AppContext.GlobalMessageBus.Publish(new EventRateExceededMessage(key));
        }

        public static void Subscribe(Action<EventRateExceededMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<EventRateExceededMessage> handler)
        {
            AppContext.GlobalMessageBus.Unsubscribe(handler);
        }

        #region Instance Methods

        public void DefaultAction()
        {

        }

        #endregion Instance Methods
    }
}
