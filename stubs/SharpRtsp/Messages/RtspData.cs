// Replaces Rtsp.Messages.RtspData of the SharpRTSP fork: an interleaved ($) chunk, or a UDP datagram
// tagged with the local port it arrived on.
namespace Rtsp.Messages
{
    public class RtspData : RtspChunk
    {
        public int Channel { get; set; }
    }
}
