// Replaces Rtsp.RtspChunkEventArgs of the SharpRTSP fork: carries a received message or data chunk.
using System;
using Rtsp.Messages;

namespace Rtsp
{
    public class RtspChunkEventArgs : EventArgs
    {
        public RtspChunkEventArgs(RtspChunk message)
        {
            Message = message;
        }

        public RtspChunk Message { get; }
    }
}
