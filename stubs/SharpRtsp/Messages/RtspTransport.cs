// Replaces Rtsp.Messages.RtspTransport of the SharpRTSP fork: the Transport header (RFC 2326 12.39),
// with the parameters the relay reads and writes.
using System.Text;

namespace Rtsp.Messages
{
    public class RtspTransport
    {
        public enum LowerTransportType
        {
            UDP,
            TCP,
        }

        public LowerTransportType LowerTransport { get; set; }
        public bool IsMulticast { get; set; }
        public PortCouple ClientPort { get; set; }
        public PortCouple ServerPort { get; set; }
        public PortCouple Interleaved { get; set; }
        public string Source { get; set; }
        public string SSrc { get; set; }

        public static RtspTransport Parse(string text)
        {
            var transport = new RtspTransport();
            foreach (var part in text.Split(';'))
            {
                var pair = part.Trim().Split(new[] { '=' }, 2);
                var key = pair[0].ToLowerInvariant();
                var value = pair.Length > 1 ? pair[1] : null;
                if (key.StartsWith("rtp/avp"))
                    transport.LowerTransport = key.EndsWith("/tcp") ? LowerTransportType.TCP : LowerTransportType.UDP;
                else if (key == "multicast" || key == "unicast")
                    transport.IsMulticast = key == "multicast";
                else if (key == "client_port")
                    transport.ClientPort = PortCouple.Parse(value);
                else if (key == "server_port")
                    transport.ServerPort = PortCouple.Parse(value);
                else if (key == "interleaved")
                    transport.Interleaved = PortCouple.Parse(value);
                else if (key == "source")
                    transport.Source = value;
                else if (key == "ssrc")
                    transport.SSrc = value;
            }
            return transport;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(LowerTransport == LowerTransportType.TCP ? "RTP/AVP/TCP" : "RTP/AVP");
            sb.Append(IsMulticast ? ";multicast" : ";unicast");
            if (Source != null) sb.Append(";source=").Append(Source);
            if (Interleaved != null) sb.Append(";interleaved=").Append(Interleaved);
            if (ClientPort != null) sb.Append(";client_port=").Append(ClientPort);
            if (ServerPort != null) sb.Append(";server_port=").Append(ServerPort);
            if (SSrc != null) sb.Append(";ssrc=").Append(SSrc);
            return sb.ToString();
        }
    }
}
