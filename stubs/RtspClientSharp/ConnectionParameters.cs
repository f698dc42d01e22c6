// Replaces RtspClientSharp.ConnectionParameters of the modified RtspClientSharp: where an RTSP stream is. Either
// the camera's URL, reached directly, or (the fork's relay form) a URL reached through the bridge's relay: the
// relay endpoint, the session's client certificate (base64 pfx) and access token, the session id, and the
// stream's unmapped URL, which names the stream on the relay.
using System;

namespace RtspClientSharp
{
    public class ConnectionParameters
    {
        public Uri ConnectionUri { get; }
        public string EndpointUrl { get; }
        public string Pfx { get; }
        public string AuthToken { get; }
        public long SessionId { get; }
        public string VideoUrl { get; }

        public bool UsesRelay => !string.IsNullOrEmpty(EndpointUrl);

        public ConnectionParameters(Uri connectionUri)
        {
            ConnectionUri = connectionUri ?? throw new ArgumentNullException(nameof(connectionUri));
        }

        public ConnectionParameters(Uri connectionUri, string endpointUrl, string pfx, string authToken, long sessionId, string videoUrl)
            : this(connectionUri)
        {
            EndpointUrl = endpointUrl;
            Pfx = pfx;
            AuthToken = authToken;
            SessionId = sessionId;
            VideoUrl = videoUrl;
        }
    }
}
