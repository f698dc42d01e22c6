namespace Talratix
{
    /// <summary>
    /// An async connection closed; sender is the connection.
    /// </summary>
    internal delegate void AsyncConnectionCloseHandler(object sender, AsyncConnectionCloseEventArgs e);
}
