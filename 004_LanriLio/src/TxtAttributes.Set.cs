using System;
using System.Collections.Generic;

/// <summary>
/// The rest of TxtAttributes: setting a value over any earlier one, and the text form of one
/// entry (a flag by its key alone, bytes in hex).
/// </summary>
partial class TxtAttributes
{
    public void Set(string key, string value)
    {
        _entries[key] = value;
    }

    public void Set(string key, byte[] value)
    {
        _entries[key] = value;
    }

    static string FormatAttribute(KeyValuePair<string, object> entry)
    {
        if (entry.Value is bool)
        {
            return entry.Key;
        }
        return entry.Key + "=" + (entry.Value is byte[] bytes ? BitConverter.ToString(bytes) : entry.Value);
    }
}
