/*
 * Message of type "pong" that carries only an id and a reply-to value.
 */
using LanriLio;

internal class PongMessage : Message
{
    public const string TypeName = "pong";

    public PongMessage(string id, string replyTo) : 
    base(1, id, replyTo, TypeName)
    {

    }
}
