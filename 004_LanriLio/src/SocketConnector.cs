/*
 * Opens an outgoing TCP connection, by default to the loopback endpoint that ConnectionListener
 * exposes.
 */
using LanriLio.UiConnection;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

class SocketConnector : SocketConnection
{
    public SocketConnector()
    {
    
    }

    public Task ConnectToDefaultAsync()
    {
        return ConnectAsync(ConnectionListener.LoopbackEndPoint);
    }

    public Task ConnectAsync(EndPoint endPoint)
    {
        // The socket is stored on the base before the connect starts.
        base.ConnectedSocket = TcpSocketFactory.CreateSocket(endPoint);
        return base.ConnectedSocket.ConnectAsync(endPoint);
    }
}
