// Replaces Rtsp.RtspTcpTransport of the SharpRTSP fork: RTSP over a TCP connection to host:port.
using System.IO;
using System.Net.Sockets;

namespace Rtsp
{
    public class RtspTcpTransport : IRtspTransport
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;

        public RtspTcpTransport(string host, int port)
        {
            this.host = host;
            this.port = port > 0 ? port : 554; // a URL without a port means the RTSP default
            client = new TcpClient(host, this.port);
        }

        public Stream GetStream() => client.GetStream();

        public string RemoteAddress => host + ":" + port;

        public bool Connected => client.Connected;

        public void Close() => client.Close();

        public void Reconnect()
        {
            client.Close();
            client = new TcpClient(host, port);
        }
    }
}
