/// <summary>The edge session connection; CloseReason says why its reliable channel gave up.</summary>
internal static class EdgeConnection
{
    internal enum CloseReason
    {
        Normal,
        Fatal,
        DecryptionFailed,
        Error,
    }
}
