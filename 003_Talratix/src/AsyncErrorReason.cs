namespace Talratix
{
    /// <summary>
    /// Why a request over the async (session/bridge) connection failed.
    /// </summary>
    internal enum AsyncErrorReason
    {
        Unexpected,
        Timeout,
        Server,
        ConnectionLost,
    }
}
