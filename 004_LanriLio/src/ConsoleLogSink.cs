/*
 * A ProtocolError subtype whose name and level both come from ResourceStrings lookups, passing
 * false to the base.
 */
using System;

internal class ConsoleLogSink : ProtocolError
{
    readonly String _Name = ResourceStrings.Lookup(29084);

    public override string Name
    {
        get { return _Name; }
    }

    public ConsoleLogSink(String value) : base(value, false)
    {
        Level = ResourceStrings.Lookup(7493);
    }
}
