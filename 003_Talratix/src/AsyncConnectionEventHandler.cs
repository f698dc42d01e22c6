namespace Talratix
{
    /// <summary>
    /// An event message arrived on an async connection; source names the sending party.
    /// </summary>
    internal delegate void AsyncConnectionEventHandler(string source, AsyncConnectionEventEventArgs e);
}
