/*
 * Wraps a Message in EventArgs so an event can pass it to its handlers.
 */
using System;
using LanriLio;

/* Event implementations with extra data. */
internal class MessageEnvelope : EventArgs
{
    private Message message;

    public MessageEnvelope(Message message)
    {
        this.Message = message;
    }

    public Message Message {
        get => message;
        private set => message = value;
    }
}
