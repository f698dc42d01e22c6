/*
 * Adapts a Java socket to the IByteTransport interface, so callers can connect, read, write and
 * shut down through .NET-style async calls. A socket is either wrapped as given or created
 * unconnected from a SocketFactory, and ConnectAsync must succeed before reads and writes. Java
 * IOExceptions raised while connecting or shutting down are rethrown as
 * System.Net.Sockets.SocketException with error code -1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Javax.Net;
using Java.Net;

class JavaSocket : IByteTransport
{
    private Socket socket;

    public JavaSocket(Socket socket)
    {
        this.socket = socket;
    }

    public JavaSocket(SocketFactory socketFactory)
    {
        socket = socketFactory.CreateSocket();
    }

    public System.Net.IPEndPoint LocalEndPoint
    {
        get
        {
            int port = socket.LocalPort;
            InetAddress inetAdress = socket.LocalAddress;

            // Java reports a port of -1, and may report a null address, until the socket is bound,
            // so either case yields null rather than an endpoint.
            if (socket.IsBound && port != -1 && inetAdress != null)
                return new System.Net.IPEndPoint(inetAdress.ToIPAddress(), port);

            return null;
        }
    }

    public bool IsOpen => socket.IsConnected;

    public void Flush()
    {
        try
        {
            socket.Close();
        }

        catch (Java.IO.IOException)
        {
            throw new System.Net.Sockets.SocketException(-1);
        }
    }

    public async Task ConnectAsync(string host, int port)
    {
        try
        {
            await socket.ConnectAsync(new InetSocketAddress(host, port));
        }

        catch (Java.IO.IOException)
        {
            throw new System.Net.Sockets.SocketException(-1);
        }
    }

    public Task<int> ReadAsync(byte[] buffer, int offset, int length, CancellationToken cancellationToken)
    {
        return socket.InputStream.ReadAsync(buffer, offset, length, cancellationToken);
    }

    public void Close()
    {
        try
        {
            // Both directions are shut down, output first, which sends end of stream to the peer.
            socket.ShutdownOutput();
            socket.ShutdownInput();
        }

        catch (Java.IO.IOException)
        {
            throw new System.Net.Sockets.SocketException(-1);
        }
    }

    public Task WriteAsync(byte[] buffer, int offset, int length)
    {
        return socket.OutputStream.WriteAsync(buffer, offset, length);
    }

    public void SetNoDelay(bool noDelay)
    {
        socket.TcpNoDelay = noDelay;
    }
}
