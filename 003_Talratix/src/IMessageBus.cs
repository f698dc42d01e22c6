using System;
using Talratix.Message;

namespace Talratix
{
    /// <summary>
    /// App-wide publish/subscribe of messages keyed by message type.
    /// </summary>
    internal interface IMessageBus
    {
        void Subscribe<TMessage>(Action<TMessage> handler) where TMessage : IMessage;
        void Unsubscribe<TMessage>(Action<TMessage> handler) where TMessage : IMessage;
        void Publish<TMessage>(TMessage message) where TMessage : IMessage;
    }
}
