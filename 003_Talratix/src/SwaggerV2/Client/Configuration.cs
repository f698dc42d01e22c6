using System.Collections.Generic;

namespace Talratix.SwaggerV2.Client
{
    /// <summary>
    /// Settings the *V3Api classes share: the ApiClient and the request timeout (milliseconds). The
    /// other settings are taken in the generated order and left to their defaults when null; the
    /// cloud scheme only uses the bearer token each call passes.
    /// </summary>
    internal class Configuration
    {
        public ApiClient ApiClient { get; private set; }

        public int Timeout
        {
            get { return ApiClient.RestClient.Timeout; }
            set { ApiClient.RestClient.Timeout = value; }
        }

        public Configuration(ApiClient apiClient, IDictionary<string, string> defaultHeader, string username, string password,
            string accessToken, IDictionary<string, string> apiKey, IDictionary<string, string> apiKeyPrefix,
            string tempFolderPath, string dateTimeFormat, int timeout)
        {
            ApiClient = apiClient;
            Timeout = timeout;
        }
    }
}
