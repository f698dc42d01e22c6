using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>A listening stream socket on one local endpoint.</summary>
class SocketListener
{
    private readonly Socket socket;

    public SocketListener(EndPoint endpoint)
    {
        socket = TcpSocketFactory.CreateSocket(endpoint);
        socket.Bind(endpoint);
    }

    /// <summary>The bound endpoint (with the port the system chose for port 0).</summary>
    public EndPoint Endpoint => socket.LocalEndPoint;

    public void Start() => socket.Listen(16);

    public void Stop() => socket.Close();

    public Task<Socket> AcceptAsync() => socket.AcceptAsync();
}
