/*
 * Another ProtocolError sink whose name comes from its own resource lookup and whose level uses
 * the common level string.
 */
using System;

internal class SyslogSink : ProtocolError
{
    readonly String _Name = ResourceStrings.Lookup(29130);

    public override string Name
    {
        get { return _Name; }
    }

    public SyslogSink(String value) : base(value, false)
    {
        Level = ResourceStrings.Lookup(7493);
    }
}
