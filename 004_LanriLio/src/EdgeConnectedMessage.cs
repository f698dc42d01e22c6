/*
 * Message of type "edgeConnected" that carries only an id and a reply-to value.
 */
using LanriLio;

internal class EdgeConnectedMessage : Message
{
    public const string TypeName = "edgeConnected";

    public EdgeConnectedMessage(string id, string replyTo) :
    base(1, id, replyTo, TypeName)
    {

    }
}
