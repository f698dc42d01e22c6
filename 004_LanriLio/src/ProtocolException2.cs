/*
 * Sealed exception type that adds nothing beyond a message string.
 */
using System;

sealed class ProtocolException2 : Exception
{
    public ProtocolException2(string message) : base(message) { }
}
