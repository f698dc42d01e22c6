/*
 * Holds a received HTTP status code, case-insensitive headers and an optional body.
 */
using System;
using System.Collections.Generic;

class HttpResponse
{
    public int Code { get; set; }

    /// <summary>
    /// Only 200 through 299 count as success; 204 does, 301 does not.
    /// </summary>
    public bool IsSuccess { get => Code >= 200 && Code < 300; }

    private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Headers => headers;

    public byte[] Body { get; set; } = null;

    public HttpResponse(int code)
    {
        Code = code;
    }

    public HttpResponse()
    {
    }

    public HttpResponse EnsureSuccess()
    {
        // A 404 throws with the message "HTTP Error: 404"; on success the response itself is
        // returned, so the check can be chained.
        if (!IsSuccess) throw new System.Net.Http.HttpRequestException("HTTP Error: " + Code);

        return this;
    }
}
