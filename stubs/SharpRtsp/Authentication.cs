// Replaces Rtsp.Authentication of the SharpRTSP fork: the server side of Basic and Digest (RFC 2617,
// no qop) authentication: the challenge header and the check of a request's Authorization header.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Rtsp.Messages;

namespace Rtsp
{
    public class Authentication
    {
        public enum Type
        {
            Basic,
            Digest,
        }

        private readonly string username;
        private readonly string password;
        private readonly string realm;
        private readonly Type authenticationType;
        private readonly string nonce = Guid.NewGuid().ToString("N");

        public Authentication(string username, string password, string realm, Type authenticationType)
        {
            this.username = username;
            this.password = password;
            this.realm = realm;
            this.authenticationType = authenticationType;
        }

        /// <summary>The WWW-Authenticate value of a 401 challenge.</summary>
        public string GetHeader()
        {
            if (authenticationType == Type.Basic)
                return "Basic realm=\"" + realm + "\"";
            return "Digest realm=\"" + realm + "\", nonce=\"" + nonce + "\"";
        }

        public bool IsValid(RtspMessage message)
        {
            if (!message.Headers.TryGetValue(RtspHeaderNames.Authorization, out var header))
                return false;
            if (authenticationType == Type.Basic)
                return header == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            if (!header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return false;

            var fields = new Dictionary<string, string>();
            foreach (var part in header.Substring(7).Split(','))
            {
                var pair = part.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                    fields[pair[0].Trim()] = pair[1].Trim().Trim('"');
            }
            if (!fields.TryGetValue("uri", out var uri) || !fields.TryGetValue("response", out var response))
                return false;
            using (var md5 = MD5.Create())
            {
                var ha1 = RtspUtils.CalculateMD5Hash(md5, username + ":" + realm + ":" + password);
                var ha2 = RtspUtils.CalculateMD5Hash(md5, message.Method + ":" + uri);
                return response == RtspUtils.CalculateMD5Hash(md5, ha1 + ":" + nonce + ":" + ha2)
                    && fields.GetValueOrDefault("username") == username
                    && fields.GetValueOrDefault("nonce") == nonce;
            }
        }
    }
}
