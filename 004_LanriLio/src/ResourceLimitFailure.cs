using LanriLio;

/// <summary>
/// A script went past one of the engine's limits (heap, time) or a host-side limit on what it
/// asks for; the host stops the script after it.
/// </summary>
class ResourceLimitFailure : LanriLioError
{
    internal enum ResourceLimitKind
    {
        Memory,
        Time,
        Strings,
    }

    public ResourceLimitKind Kind { get; }

    public ResourceLimitFailure(ResourceLimitKind kind) : base(kind.ToString(), true)
    {
        Kind = kind;
    }
}
