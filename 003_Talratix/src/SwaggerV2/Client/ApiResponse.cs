using System.Collections.Generic;

namespace Talratix.SwaggerV2.Client
{
    /// <summary>
    /// A successful call's answer: the status code, the response headers and the data (for object the
    /// response's raw JSON text, null when the body is empty).
    /// </summary>
    internal class ApiResponse<T>
    {
        public int StatusCode { get; private set; }
        public IDictionary<string, string> Headers { get; private set; }
        public T Data { get; private set; }

        public ApiResponse(int statusCode, IDictionary<string, string> headers, T data)
        {
            StatusCode = statusCode;
            Headers = headers;
            Data = data;
        }
    }
}
