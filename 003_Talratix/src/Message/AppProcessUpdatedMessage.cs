/*
 * Carries a name and a ProcUpdateOnly flag across the global message bus. Send builds the message
 * and publishes it. Subscribe and Unsubscribe add or remove handlers for this message type on the
 * same bus.
 */
using System;

namespace Talratix.Message
{
    class AppProcessUpdatedMessage: IMessage
    {
        public string Name { get; }
        public bool ProcUpdateOnly { get; }

        private AppProcessUpdatedMessage(string name, bool procUpdateOnly)
        {
            Name = name;
            ProcUpdateOnly = procUpdateOnly;
        }

        /// <summary>
        /// If the flag is left out it is sent as false. For example, Send(name) publishes a message
        /// with ProcUpdateOnly set to false.
        /// </summary>
        public static void Send(string name, bool procUpdateOnly = false)
        {
            AppContext.GlobalMessageBus.Publish(new AppProcessUpdatedMessage(name, procUpdateOnly));
        }

        public static void Subscribe(Action<AppProcessUpdatedMessage> handler)
        {
            AppContext.GlobalMessageBus.Subscribe(handler);
        }

        public static void Unsubscribe(Action<AppProcessUpdatedMessage> handler)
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
