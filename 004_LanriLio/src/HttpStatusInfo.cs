/*
 * Pairs an HTTP status code with its reason phrase, both fixed once constructed.
 */
using System.Net;
using Newtonsoft.Json.Linq;


internal class HttpStatusInfo
{
    /// <summary>
    /// Nullable, so the status code may be absent.
    /// </summary>
    public HttpStatusCode? StatusCode { get; private set; }

    public string ReasonPhrase { get; private set; }


    internal HttpStatusInfo(HttpStatusCode? statusCode, string reasonPhrase)
    {
        this.StatusCode = statusCode;
        this.ReasonPhrase = reasonPhrase;
    }

}
