// Replaces the request classes of the SharpRTSP fork (Rtsp.Messages.RtspRequestOptions ...): one per method.
namespace Rtsp.Messages
{
    public class RtspRequestOptions : RtspRequest { public RtspRequestOptions() : base("OPTIONS") { } }

    public class RtspRequestDescribe : RtspRequest { public RtspRequestDescribe() : base("DESCRIBE") { } }

    public class RtspRequestSetup : RtspRequest
    {
        public RtspRequestSetup() : base("SETUP") { }

        /// <summary>The transports the Transport header offers, in order of preference.</summary>
        public RtspTransport[] GetTransports()
        {
            if (!Headers.TryGetValue(RtspHeaderNames.Transport, out var value))
                return new[] { new RtspTransport() };
            return System.Array.ConvertAll(value.Split(','), RtspTransport.Parse);
        }
    }

    public class RtspRequestPlay : RtspRequest { public RtspRequestPlay() : base("PLAY") { } }

    public class RtspRequestPause : RtspRequest { public RtspRequestPause() : base("PAUSE") { } }

    public class RtspRequestTeardown : RtspRequest { public RtspRequestTeardown() : base("TEARDOWN") { } }

    public class RtspRequestGetParameter : RtspRequest { public RtspRequestGetParameter() : base("GET_PARAMETER") { } }

    public class RtspRequestSetParameter : RtspRequest { public RtspRequestSetParameter() : base("SET_PARAMETER") { } }

    public class RtspRequestAnnounce : RtspRequest { public RtspRequestAnnounce() : base("ANNOUNCE") { } }

    public class RtspRequestRecord : RtspRequest { public RtspRequestRecord() : base("RECORD") { } }
}
