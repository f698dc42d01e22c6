// Camera stand-in: the RTSP transport of one viewer connection the camera accepted (the SharpRtsp replacement's
// own TCP transport only connects out).
using System.IO;
using System.Net.Sockets;
using Rtsp;

namespace Camera
{
    internal sealed class AcceptedTransport : IRtspTransport
    {
        private readonly TcpClient client;

        public AcceptedTransport(TcpClient client)
        {
            this.client = client;
            RemoteAddress = client.Client.RemoteEndPoint.ToString();
        }

        public Stream GetStream() => client.GetStream();

        public string RemoteAddress { get; }

        public bool Connected => client.Connected;

        public void Close() => client.Close();

        public void Reconnect()
        {
        }
    }
}
