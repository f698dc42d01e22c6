using System;

/// <summary>A session transport could not connect or send.</summary>
internal class TransportException : Exception
{
    public TransportException(string message) : base(message) { }
}
