using System.Net;
using System.Net.Sockets;

/// <summary>Makes the TCP stream socket for an endpoint's address family.</summary>
static class TcpSocketFactory
{
    public static Socket CreateSocket(EndPoint endPoint) => new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
}
