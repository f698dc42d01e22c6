using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace Talratix.SwaggerV2.Client
{
    /// <summary>
    /// One RestClient shared by all *V3Api classes. Every call is one HTTP request built by the rule in
    /// README ("Cloud REST scheme"): GET when the operation only reads (name starting with Get, Find,
    /// Count, Search, Check or Can, and no body), POST otherwise; path /v3/{Api}/{Operation}; scalar and
    /// list arguments as query parameters, the one object argument as JSON body (a stream as raw bytes).
    /// GETs go through the RestCache, so invalidate skips a cached answer.
    /// </summary>
    internal class ApiClient
    {
        static readonly string[] ReadPrefixes = { "Get", "Find", "Count", "Search", "Check", "Can" };
        const string OperationSuffix = "AsyncWithHttpInfo";

        /// <summary>
        /// Debug hook: when set, it may answer a call in place of the server (null lets it through).
        /// </summary>
        public static IErrorInjector ErrorInjector { get; set; }

        public RestClient RestClient { get; private set; }

        public RestCache Cache { get; } = new RestCache();

        public ApiClient(string basePath)
        {
            RestClient = new RestClient(basePath);
        }

        public async Task<ApiResponse<T>> CallAsync<T>(string api, string method, string authorization, object body,
            CancellationToken cancellationToken, bool invalidate, params (string Name, object Value)[] query)
        {
            var operation = method.EndsWith(OperationSuffix) ? method.Substring(0, method.Length - OperationSuffix.Length) : method;
            bool read = body == null && ReadPrefixes.Any(p => operation.StartsWith(p, StringComparison.Ordinal) && (operation.Length == p.Length || char.IsUpper(operation[p.Length])));
            var request = new RestRequest("/v3/" + api + "/" + operation, read ? Method.GET : Method.POST);
            if (authorization != null)
                request.AddHeader("Authorization", authorization);
            foreach (var (name, value) in query)
            {
                if (value == null)
                    continue;
                if (value is IEnumerable list && !(value is string))
                    foreach (var item in list)
                        request.AddQueryParameter(name, Format(item));
                else
                    request.AddQueryParameter(name, Format(value));
            }
            if (body is Stream stream)
            {
                using (var copy = new MemoryStream())
                {
                    await stream.CopyToAsync(copy, 81920, cancellationToken);
                    request.AddParameter("application/octet-stream", copy.ToArray(), ParameterType.RequestBody);
                }
            }
            else if (body != null)
                request.AddParameter("application/json", JsonConvert.SerializeObject(body), ParameterType.RequestBody);

            IRestResponse response = null;
            var injector = ErrorInjector;
            if (injector != null)
                response = await injector.InjectErrorAsync(method, request, cancellationToken);
            if (response == null)
                response = read ? await Cache.CachedGetAsync(RestClient, request, cancellationToken, invalidate)
                                : await RestClient.ExecuteTaskAsync(request, cancellationToken);

            int status = (int)response.StatusCode;
            if (status >= 400)
                throw new ApiException(status, "Error calling " + operation + ": " + response.Content, response.Content);
            if (status == 0)
                throw new ApiException(status, "Error calling " + operation + ": " + response.ErrorMessage, response.ErrorMessage);

            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in response.Headers)
                headers[h.Name] = h.Value?.ToString();
            object data;
            if (typeof(T) == typeof(byte[]))
                data = response.RawBytes;
            else if (string.IsNullOrEmpty(response.Content))
                data = null;
            else if (typeof(T) == typeof(object) || typeof(T) == typeof(string))
                data = response.Content;
            else
                data = JsonConvert.DeserializeObject<T>(response.Content);
            return new ApiResponse<T>(status, headers, (T)data);
        }

        static string Format(object value)
        {
            if (value is bool b)
                return b ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
