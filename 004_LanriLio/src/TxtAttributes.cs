/*
 * Stores TXT record attributes by key, each as a flag (stored as true), a string or a byte array.
 * Keys must be unique, because every add uses Dictionary.Add, which throws on a repeated key.
 * AddPair parses "key=value" text into either a flag entry or a string entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

partial class TxtAttributes : ICloneable
{
    readonly Dictionary<string, object> _entries;

    /// <summary>
    /// Returns a snapshot of the keys, so later changes to the attributes don't alter it.
    /// </summary>
    public IReadOnlyCollection<string> Keys => new System.Collections.ObjectModel.ReadOnlyCollection<string>(_entries.Keys.ToList());

    TxtAttributes(TxtAttributes other)
    {
        // Copies the dictionary, but string and byte-array values are shared with the original.
        _entries = new Dictionary<string, object>(other._entries);
    }

    public TxtAttributes()
    {
        _entries = new Dictionary<string, object>();
    }

    /// <summary>
    /// Throws KeyNotFoundException for an absent key; check HasKey first.
    /// </summary>
    public object GetValue(string key) => _entries[key];

    public bool HasKey(string key) => _entries.ContainsKey(key);

    public void AddFlag(string key)
    {
        _entries.Add(key, true);
    }

    public void AddString(string key, string value)
    {
        _entries.Add(key, value);
    }

    public void AddBytes(string key, byte[] value)
    {
        _entries.Add(key, value);
    }

    public bool Remove(string key)
    {
        return _entries.Remove(key);
    }

    public object Clone()
    {
        return new TxtAttributes(this);
    }

    public void AddPair(string keyValueStr)
    {
        var kv = ParseKeyValue(keyValueStr);

        if (_entries.ContainsKey(kv.Key)) throw new ArgumentException(kv.Key + "' is already used");

        if (kv.Value == null)
        {
            AddFlag(kv.Key);
        }
        else
        {
            this.AddString(kv.Key, kv.Value);
        }
    }

    KeyValuePair<string, string> ParseKeyValue(string keyValuePair)
    {
        int length = keyValuePair.Length;

        if (length == 0)
        {
            throw new ArgumentException("Argument can't be empty");
        }

        // Splits at the first '=', so "a=b=c" yields key "a" and value "b=c"; "flag" with no '='
        // yields a null value, and "a=" yields an empty string.
        int pos = keyValuePair.IndexOf('=');

        if (pos == 0) throw new ArgumentException("Argument name can't be empty");

        if (pos < 0)
        {
            return new KeyValuePair<string, string>(keyValuePair, null);
        }
        else
        {
            return new KeyValuePair<string, string>(keyValuePair.Substring(0, pos), keyValuePair.Substring(pos + 1));
        }
    }

    public override string ToString()
    {
        return string.Join("; ", _entries.Select(FormatKeyValue));
    }

    string FormatKeyValue(KeyValuePair<string, object> entry)
    {
        return FormatAttribute(entry);
    }
}
