// Replaces Rtsp.Messages.RtspMessage of the SharpRTSP fork: a request or response line, headers and body.
// ExternalCSeq is the fork's addition: the CSeq of the viewer request a relayed request stands for.
using System;
using System.Collections.Generic;
using System.Text;

namespace Rtsp.Messages
{
    public abstract class RtspMessage : RtspChunk
    {
        /// <summary>The first line: "METHOD url RTSP/1.0" or "RTSP/1.0 code reason".</summary>
        public string Command { get; set; }

        public Dictionary<string, string> Headers { get; private set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public int ExternalCSeq { get; set; }

        public int CSeq
        {
            get => Headers.TryGetValue(RtspHeaderNames.CSeq, out var v) && int.TryParse(v, out var n) ? n : 0;
            set => Headers[RtspHeaderNames.CSeq] = value.ToString();
        }

        /// <summary>The session id, without parameters such as ";timeout=60".</summary>
        public string Session
        {
            get => Headers.TryGetValue(RtspHeaderNames.Session, out var v) ? v.Split(';')[0].Trim() : null;
            set
            {
                if (value == null) Headers.Remove(RtspHeaderNames.Session);
                else Headers[RtspHeaderNames.Session] = value;
            }
        }

        public virtual string Method => Command?.Split(' ')[0];

        /// <summary>Adds one "Name: value" header line.</summary>
        public void AddHeader(string line)
        {
            var colon = line.IndexOf(':');
            Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }

        public virtual object Clone()
        {
            var copy = (RtspMessage)MemberwiseClone();
            copy.Headers = new Dictionary<string, string>(Headers, StringComparer.OrdinalIgnoreCase);
            copy.Data = (byte[])Data.Clone();
            return copy;
        }

        /// <summary>Copies the headers (all but CSeq) and the body of another message into this one.</summary>
        protected void CopyHeadersAndBody(RtspMessage external)
        {
            foreach (var header in external.Headers)
            {
                if (!header.Key.Equals(RtspHeaderNames.CSeq, StringComparison.OrdinalIgnoreCase))
                    Headers[header.Key] = header.Value;
            }
            Data = (byte[])external.Data.Clone();
        }

        public override string ToString()
        {
            var sb = new StringBuilder(Command).Append("\r\n");
            foreach (var header in Headers)
            {
                if (!header.Key.Equals(RtspHeaderNames.ContentLength, StringComparison.OrdinalIgnoreCase))
                    sb.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            if (Data.Length > 0)
                sb.Append(RtspHeaderNames.ContentLength).Append(": ").Append(Data.Length).Append("\r\n");
            return sb.Append("\r\n").ToString();
        }

        /// <summary>The message as sent on the wire: head, then body.</summary>
        public byte[] ToBytes()
        {
            var head = Encoding.UTF8.GetBytes(ToString());
            var bytes = new byte[head.Length + Data.Length];
            head.CopyTo(bytes, 0);
            Data.CopyTo(bytes, head.Length);
            return bytes;
        }
    }
}
