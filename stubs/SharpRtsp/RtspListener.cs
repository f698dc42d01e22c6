// Replaces Rtsp.RtspListener of the SharpRTSP fork: reads RTSP messages and interleaved data chunks from a
// transport on its own thread and raises them; numbers the requests it sends (CSeq) and matches each response
// to its request. The fork's LookupReceivedRequest finds a received request by its CSeq.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Rtsp.Messages;

namespace Rtsp
{
    public class RtspListener : IDisposable
    {
        private readonly IRtspTransport transport;
        private readonly object writeLock = new object();
        private readonly Dictionary<int, RtspRequest> sentRequests = new Dictionary<int, RtspRequest>();
        private readonly Dictionary<int, RtspRequest> receivedRequests = new Dictionary<int, RtspRequest>();
        private Thread thread;
        private volatile bool stopping;
        private int sequenceNumber;

        public RtspListener(IRtspTransport transport)
        {
            this.transport = transport;
        }

        public event EventHandler<RtspChunkEventArgs> MessageReceived;
        public event EventHandler<RtspChunkEventArgs> DataReceived;

        public bool AutoReconnect { get; set; }

        public string RemoteAdress => transport.RemoteAddress;

        public void Start()
        {
            thread = new Thread(ReadLoop) { IsBackground = true, Name = "RtspListener " + RemoteAdress };
            thread.Start();
        }

        public void Stop()
        {
            stopping = true;
            transport.Close();
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(TimeSpan.FromSeconds(5));
        }

        public void Dispose() => Stop();

        public RtspRequest LookupReceivedRequest(int cseq)
        {
            lock (receivedRequests)
            {
                if (receivedRequests.TryGetValue(cseq, out var request))
                    receivedRequests.Remove(cseq);
                return request;
            }
        }

        /// <summary>Sends a message; a request gets the next CSeq and is kept to be matched with its response.</summary>
        public bool SendMessage(RtspMessage message)
        {
            try
            {
                lock (writeLock)
                {
                    if (!EnsureConnected())
                        return false;
                    if (message is RtspRequest request)
                    {
                        request.CSeq = ++sequenceNumber;
                        lock (sentRequests)
                            sentRequests[request.CSeq] = request;
                    }
                    var bytes = message.ToBytes();
                    var stream = transport.GetStream();
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Sends an interleaved chunk: '$', channel, 16-bit length, payload.</summary>
        public bool SendData(int channel, byte[] data)
        {
            try
            {
                lock (writeLock)
                {
                    if (!EnsureConnected())
                        return false;
                    var bytes = new byte[data.Length + 4];
                    bytes[0] = (byte)'$';
                    bytes[1] = (byte)channel;
                    bytes[2] = (byte)(data.Length >> 8);
                    bytes[3] = (byte)data.Length;
                    data.CopyTo(bytes, 4);
                    var stream = transport.GetStream();
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool EnsureConnected()
        {
            if (transport.Connected)
                return true;
            if (!AutoReconnect || stopping)
                return false;
            transport.Reconnect();
            return transport.Connected;
        }

        private void ReadLoop()
        {
            try
            {
                var stream = new BufferedStream(transport.GetStream());
                while (!stopping)
                {
                    var first = stream.ReadByte();
                    if (first < 0)
                        return;
                    if (first == '$')
                    {
                        var channel = ReadByteOrThrow(stream);
                        var length = (ReadByteOrThrow(stream) << 8) | ReadByteOrThrow(stream);
                        var chunk = new RtspData { Channel = channel, Data = ReadExactly(stream, length) };
                        DataReceived?.Invoke(this, new RtspChunkEventArgs(chunk));
                    }
                    else if (first != '\r' && first != '\n')
                    {
                        MessageReceived?.Invoke(this, new RtspChunkEventArgs(ReadMessage(stream, (char)first + ReadLine(stream))));
                    }
                }
            }
            catch (Exception)
            {
                // The transport was closed or sent something that is not RTSP: reading ends.
            }
        }

        private RtspMessage ReadMessage(Stream stream, string firstLine)
        {
            RtspMessage message = firstLine.StartsWith("RTSP/")
                ? new RtspResponse()
                : (RtspMessage)RtspRequest.Create(firstLine.Split(' ')[0]);
            message.Command = firstLine;
            for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                message.AddHeader(line);
            if (message.Headers.TryGetValue(RtspHeaderNames.ContentLength, out var length))
                message.Data = ReadExactly(stream, int.Parse(length));

            if (message is RtspResponse response)
            {
                lock (sentRequests)
                {
                    if (sentRequests.TryGetValue(response.CSeq, out var request))
                    {
                        sentRequests.Remove(response.CSeq);
                        response.OriginalRequest = request;
                    }
                }
            }
            else
            {
                lock (receivedRequests)
                    receivedRequests[message.CSeq] = (RtspRequest)message;
            }
            return message;
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            for (var b = ReadByteOrThrow(stream); b != '\n'; b = ReadByteOrThrow(stream))
            {
                if (b != '\r')
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static int ReadByteOrThrow(Stream stream)
        {
            var b = stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException();
            return b;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            stream.ReadExactly(data, 0, count);
            return data;
        }
    }
}
