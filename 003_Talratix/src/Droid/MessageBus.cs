/*
 * In-process publish/subscribe bus keyed by the exact message type: handlers registered for one
 * TMessage receive only messages published as that same type. A lock guards the subscriber table,
 * and publishing copies the handler list under the lock and then runs the copies outside it. A
 * handler's exception is logged without stopping the remaining handlers. When no handler exists
 * for the type, the message's own DefaultAction runs instead.
 */
using System;
using System.Collections.Generic;
using Talratix.Message;

namespace Talratix.Droid
{
    class MessageBus : IMessageBus
    {
        /// <summary>
        /// A key is present only while its list holds at least one handler, because Unsubscribe
        /// removes lists that become empty.
        /// </summary>
        private Dictionary<Type, List<object>> subscribers = new Dictionary<Type, List<object>>();
        private object _lock = new object();

        public void Subscribe<TMessage>(Action<TMessage> handler) where TMessage : IMessage
        {
            lock (_lock)
            {
                if (subscribers.ContainsKey(typeof(TMessage)))
                {
                    // Duplicates are kept, so a handler subscribed twice runs twice per publish.
                    subscribers[typeof(TMessage)].Add(handler);                
                }
                else
                {
                    subscribers[typeof(TMessage)] = new List<object> { handler };
                }
            }
        }

        public void Unsubscribe<TMessage>(Action<TMessage> handler) where TMessage : IMessage
        {
            lock (_lock)
            {
                if (subscribers.ContainsKey(typeof(TMessage)))
                {
                    var handlers = subscribers[typeof(TMessage)];
                    // List.Remove drops only the first equal delegate, undoing one Subscribe call.
                    handlers.Remove(handler);

                    if (handlers.Count == 0)
                        subscribers.Remove(typeof(TMessage));
                }
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : IMessage
        {
            object[] handlers = null;

            lock (_lock)
            {
                if (subscribers.ContainsKey(typeof(TMessage)))
                {
                    // Snapshotting lets handlers subscribe or unsubscribe during Publish without
                    // breaking the loop.
                    handlers = subscribers[typeof(TMessage)].ToArray();
                }
            }

            if (handlers != null)
            {
                // Execute the handlers outside the lock so other code
                // can run whilst we handle the subscribers
                foreach (var handler in handlers)
                {
                    try
                    {
                        (handler as Action<TMessage>)?.Invoke(message);
                    }
                    catch (Exception ex)
                    {
                        Util.LogEx(ex);
                    }
                }   
            }
            else
            {
                message.DefaultAction();
            }
        }
    }
}
