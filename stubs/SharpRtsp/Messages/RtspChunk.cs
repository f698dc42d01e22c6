// Replaces Rtsp.Messages.RtspChunk of the SharpRTSP fork: what a listener receives (a message or a data chunk).
namespace Rtsp.Messages
{
    public abstract class RtspChunk
    {
        /// <summary>A message's body, or the payload of a data chunk.</summary>
        public byte[] Data { get; set; } = new byte[0];
    }
}
