using System;

namespace Talratix.SwaggerV2.Client
{
    /// <summary>
    /// A failed call: ErrorCode is the HTTP status (0 when the server could not be reached) and
    /// ErrorContent the response body, the cloud's JSON error {"name": ...} (or the transport's message).
    /// </summary>
    internal class ApiException : Exception
    {
        public int ErrorCode { get; private set; }
        public object ErrorContent { get; private set; }

        public ApiException(int errorCode, string message, object errorContent = null) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }
    }
}
