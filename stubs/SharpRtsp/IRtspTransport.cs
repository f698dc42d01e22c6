// Replaces Rtsp.IRtspTransport of the SharpRTSP fork: the byte stream an RtspListener reads and writes.
using System.IO;

namespace Rtsp
{
    public interface IRtspTransport
    {
        Stream GetStream();
        string RemoteAddress { get; }
        bool Connected { get; }
        void Close();
        void Reconnect();
    }
}
