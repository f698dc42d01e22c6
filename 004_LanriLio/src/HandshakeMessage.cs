/*
 * Sends type "ping", not "handshake", and carries only an id and a reply-to value.
 */
using LanriLio;

internal class HandshakeMessage : Message
{
    public const string TypeName = "ping";

    public HandshakeMessage(string id, string replyTo) :
    base(1, id, replyTo, TypeName)
    {
        
    }
}
