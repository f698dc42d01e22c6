/*
 * Message of type "hello" that carries only an id and a reply-to value.
 */
using LanriLio;

internal class HelloMessage : Message
{
    public const string TypeName = "hello";

    public HelloMessage(string id, string replyTo) : 
    base(1, id, replyTo, TypeName)
    {

    }
}
