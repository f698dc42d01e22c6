// Replaces Rtsp.RtspUtils of the SharpRTSP fork: the log delegate and the helpers 005 calls.
using System.Security.Cryptography;
using System.Text;
using Rtsp.Messages;

namespace Rtsp
{
    public static class RtspUtils
    {
        public delegate void LogDebug(string format, params object[] args);

        public static void PrintRTSPMessage(RtspMessage message, LogDebug logger)
        {
            if (message != null)
                logger("{0}", message.ToString());
        }

        /// <summary>The URL of a request line "METHOD url RTSP/1.0", or null if the line is not that method.</summary>
        public static string GetServerUrlFromRequestCommand(string command, string method)
        {
            var parts = command?.Split(' ');
            if (parts == null || parts.Length < 2 || parts[0] != method)
                return null;
            return parts[1];
        }

        /// <summary>Lower-case hex MD5 of the UTF-8 text, as Digest authentication uses it.</summary>
        public static string CalculateMD5Hash(MD5 md5, string input)
        {
            var sb = new StringBuilder();
            foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}
