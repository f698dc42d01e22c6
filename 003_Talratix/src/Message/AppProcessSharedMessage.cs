/*
 * Carries one name string across the global message bus. Send wraps it in a new message and
 * publishes it. Subscribe and Unsubscribe add or remove handlers for this message type on that
 * same bus.
 */
using System;

namespace Talratix.Message
{
    class AppProcessSharedMessage : IMessage
    {
        public string Name { get; }

        /// <summary>
        /// The constructor is private, so Send is the only place where instances are created.
        /// </summary>
        private AppProcessSharedMessage(string name)
        {
            Name = name;
        }

        public static void Send(string name)
        {
            AppContext.GlobalMessageBus.Publish(new AppProcessSharedMessage(name));
        }

        public static void Subscribe(Action<AppProcessSharedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<AppProcessSharedMessage> handler)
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
