// Camera stand-in: one viewer's RTSP session. Answers OPTIONS, DESCRIBE (one H.264 video track), SETUP (RTP
// interleaved on the connection only), PLAY and TEARDOWN; between PLAY and TEARDOWN it sends one RTP packet on the
// interleaved channel every 40 ms. Every request line is printed.
using System;
using System.Text;
using System.Threading;
using Rtsp;
using Rtsp.Messages;

namespace Camera
{
    internal sealed class CameraSession
    {
        private const string Sdp = "v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=Camera\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:trackID=0\r\n";

        private readonly RtspListener listener;
        private readonly string session = new Random().Next(100000, 999999).ToString();
        private int channel;
        private Timer sender;
        private ushort sequence;

        public CameraSession(IRtspTransport transport)
        {
            listener = new RtspListener(transport);
            listener.MessageReceived += (s, e) => Answer(e.Message as RtspRequest);
        }

        public void Start() => listener.Start();

        private void Answer(RtspRequest request)
        {
            if (request == null)
                return;
            Console.WriteLine(listener.RemoteAdress + " " + request.Command);
            var response = request.CreateResponse();
            switch (request.Method)
            {
                case "OPTIONS":
                    response.Headers["Public"] = "OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN";
                    break;
                case "DESCRIBE":
                    response.Headers["Content-Type"] = "application/sdp";
                    response.Headers["Content-Base"] = request.RtspUri.ToString().TrimEnd('/') + "/";
                    response.Data = Encoding.UTF8.GetBytes(Sdp);
                    break;
                case "SETUP":
                    var transport = ((RtspRequestSetup)request).GetTransports()[0];
                    if (transport.LowerTransport != RtspTransport.LowerTransportType.TCP)
                    {
                        response.ReturnCode = 461;
                        break;
                    }
                    transport.Interleaved ??= new PortCouple(0, 1);
                    channel = transport.Interleaved.First;
                    response.Headers[RtspHeaderNames.Transport] = transport.ToString();
                    response.Session = session;
                    break;
                // PLAY starts the packet timer even before any SETUP, and no request's Session
                // header is checked; an RTSP server following the standard answers these with 455
                // and 454.
                case "PLAY":
                    response.Session = session;
                    sender ??= new Timer(_ => SendPacket(), null, 0, 40);
                    break;
                case "TEARDOWN":
                    sender?.Dispose();
                    sender = null;
                    break;
                default:
                    response.ReturnCode = 501;
                    break;
            }
            listener.SendMessage(response);
        }

        /// <summary>An RTP header (version 2, payload type 96, sequence, 90 kHz timestamp, SSRC) and a filler NAL unit.</summary>
        private void SendPacket()
        {
            var packet = new byte[16];
            packet[0] = 0x80;
            packet[1] = 96;
            var seq = sequence++;
            packet[2] = (byte)(seq >> 8);
            packet[3] = (byte)seq;
            var timestamp = (uint)(seq * 3600);
            for (var i = 0; i < 4; i++)
                packet[4 + i] = (byte)(timestamp >> (24 - 8 * i));
            packet[8] = 0x0C; packet[9] = 0xA1; packet[10] = 0x0E; packet[11] = 0x55;
            packet[12] = 0x0C; // NAL unit type 12: filler data
            if (!listener.SendData(channel, packet))
            {
                sender?.Dispose();
                sender = null;
            }
        }
    }
}
