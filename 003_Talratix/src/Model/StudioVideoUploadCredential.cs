/*
 * Splits an upload location URL into a bucket name and a path, then copies the access key id,
 * expiration, secret key and session token from a nested credential object. Every property starts
 * as an empty string and is overwritten only when its parsing step succeeds. A bad URL or a
 * missing credential object therefore leaves the affected fields empty rather than null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// S3 temporary credential 
    /// Define what to use for uploading videos.
    /// </summary>
    internal class StudioVideoUploadCredential
    {
        private const string UploadLocationKey = "uploadLocation";
        private const string CredentialKey = "credential";
        private const string AccessKeyIdKey = "AccessKeyId";
        private const string ExpirationKey = "Expiration";
        private const string SecretAccessKeyKey = "SecretAccessKey";
        private const string SessionTokenKey = "SessionToken";

        public string UploadLocation { get; } = String.Empty;
        public string S3BucketName { get; } = String.Empty;
        public string AccessKeyId { get; } = String.Empty;
        public string Expiration { get; } = String.Empty;
        public string SecretAccessKey { get; } = String.Empty;
        public string SessionToken { get; } = String.Empty;

        public StudioVideoUploadCredential(JObject json)
        {
            // the whole upload location includes the bucket name as the host
            // part of the url.  We need to parse this out and separate them.

            var url = json.StringOrEmpty(UploadLocationKey);
            try
            {
                Uri uri = new Uri(url);
                this.S3BucketName = uri.Host;
                var path = uri.PathAndQuery;
                // PathAndQuery keeps any query string, and the leading slash is dropped so the
                // stored location does not start with one.
                if (path.StartsWith('/'))
                {
                    UploadLocation = path.Substring(1);
                }
                else
                {
                    UploadLocation = path;
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }


            // Credentials are read only when the credential key holds a JSON object. If it is
            // absent or holds another kind of value, the four fields keep their empty defaults.
            if (json[CredentialKey] != null && json[CredentialKey] is JObject)
            {
                JObject cred = (JObject)json[CredentialKey];
                AccessKeyId = cred.StringOrEmpty(AccessKeyIdKey);
                Expiration = cred.StringOrEmpty(ExpirationKey);
                SecretAccessKey = cred.StringOrEmpty(SecretAccessKeyKey);
                SessionToken = cred.StringOrEmpty(SessionTokenKey);
            }
        }
    }
}
