using Rtsp.Messages;

namespace RtspProxy
{
    /// <summary>
    /// Routes one media stream between the proxy's UDP port and its destination.
    /// </summary>
    public class MediaTransport
    {
        public int ProxyPort;
        public int TargetPort; // A client port if Hostname is not null; another media ProxyPort
        public string Hostname;
        public RtspTransport Transport;
    }
}
