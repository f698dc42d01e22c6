// Replaces Rtsp.Messages.RtspRequest of the SharpRTSP fork. CloneExternalRequest is the fork's addition:
// it copies a viewer request's headers and body into the request sent upstream and remembers its CSeq.
using System;
using System.Collections.Generic;

namespace Rtsp.Messages
{
    public class RtspRequest : RtspMessage
    {
        internal RtspRequest(string method)
        {
            Command = method + " * RTSP/1.0";
        }

        public Uri RtspUri
        {
            get => new Uri(Command.Split(' ')[1]);
            set => Command = Method + " " + value + " RTSP/1.0";
        }

        public RtspResponse CreateResponse()
        {
            var response = new RtspResponse { OriginalRequest = this, CSeq = CSeq };
            if (Session != null)
                response.Headers[RtspHeaderNames.Session] = Headers[RtspHeaderNames.Session];
            return response;
        }

        public RtspRequest CloneExternalRequest(RtspMessage externalRequest)
        {
            CopyHeadersAndBody(externalRequest);
            ExternalCSeq = externalRequest.CSeq;
            return this;
        }

        internal static RtspRequest Create(string method)
        {
            switch (method)
            {
                case "OPTIONS": return new RtspRequestOptions();
                case "DESCRIBE": return new RtspRequestDescribe();
                case "SETUP": return new RtspRequestSetup();
                case "PLAY": return new RtspRequestPlay();
                case "PAUSE": return new RtspRequestPause();
                case "TEARDOWN": return new RtspRequestTeardown();
                case "GET_PARAMETER": return new RtspRequestGetParameter();
                case "SET_PARAMETER": return new RtspRequestSetParameter();
                case "ANNOUNCE": return new RtspRequestAnnounce();
                case "RECORD": return new RtspRequestRecord();
                default: return new RtspRequest(method);
            }
        }
    }
}
