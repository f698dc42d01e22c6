// Replaces Rtsp.RtspHeaderNames of the SharpRTSP fork: the header names used by 005 and the listener.
namespace Rtsp
{
    public static class RtspHeaderNames
    {
        public const string Authorization = "Authorization";
        public const string WWWAuthenticate = "WWW-Authenticate";
        public const string Transport = "Transport";
        public const string CSeq = "CSeq";
        public const string Session = "Session";
        public const string ContentLength = "Content-Length";
    }
}
