/*
 * Common base for the protocol request commands; it passes the message straight to Request2.
 */
using LanriLio;

internal abstract class ProtocolMessageBase : Request2 {
    public ProtocolMessageBase(Message msg) : base(msg) { }
}
