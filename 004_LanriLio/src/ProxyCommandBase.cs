using System;
using LanriLio;

/// <summary>
/// Base of the proxy commands: each carries the id
/// of the proxy it is about (ProxyId), which its response reports back.
/// </summary>
internal abstract class ProxyCommandBase : Request2
{
    public string ProxyId => (string)Data[ResourceStrings.Lookup(6197)];

    protected ProxyCommandBase(Message message) : base(message) { }

    protected ProxyCommandBase(string src, string dst, string type) : base(src, dst, type) { }
}
