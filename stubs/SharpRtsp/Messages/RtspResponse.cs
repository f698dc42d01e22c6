// Replaces Rtsp.Messages.RtspResponse of the SharpRTSP fork. CloneExternalMessage is the fork's addition:
// it copies the status, headers and body of the camera's response into the response to the viewer.
namespace Rtsp.Messages
{
    public class RtspResponse : RtspMessage
    {
        public RtspResponse()
        {
            ReturnCode = 200;
        }

        /// <summary>The request this answers (matched by CSeq on receipt, or the one that created it).</summary>
        public RtspRequest OriginalRequest { get; set; }

        public int ReturnCode
        {
            get => int.TryParse(Command.Split(' ')[1], out var code) ? code : 0;
            set => Command = "RTSP/1.0 " + value + " " + Reason(value);
        }

        public bool IsOk => ReturnCode >= 200 && ReturnCode < 300;

        public RtspMessage CloneExternalMessage(RtspMessage externalMessage)
        {
            CopyHeadersAndBody(externalMessage);
            if (externalMessage is RtspResponse)
                Command = externalMessage.Command;
            return this;
        }

        private static string Reason(int code)
        {
            switch (code)
            {
                case 200: return "OK";
                case 401: return "Unauthorized";
                case 461: return "Unsupported Transport";
                case 500: return "Internal Server Error";
                default: return "Status";
            }
        }
    }
}
