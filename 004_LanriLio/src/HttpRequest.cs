/*
 * Holds the settings of one outgoing HTTP request: its URL, method, case-insensitive headers,
 * optional body, a 30-second timeout and redirect following, which is on by default.
 */
using System;
using System.Collections.Generic;

class HttpRequest
{
    public Uri Url { get; set; }

    public HttpRequest(Uri url)
    {
        Url = url;
    }

    public HttpRequest(string url) : this(new Uri(url))
    {
    }

    public HttpRequest()
    {
    }

    private string method = "GET";
    /// <summary>
    /// Stores the method upper-cased, so "post" becomes "POST"; null stays null.
    /// </summary>
    public string Method { get => method; set => method = value?.ToUpper(); }

    private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> Headers => headers;

    public byte[] Body { get; set; } = null;

    private TimeSpan timeout = TimeSpan.FromSeconds(30);
    public TimeSpan Timeout { get => timeout; set => timeout = value; }

    private bool followRedirects = true;
    public bool FollowRedirects { get => followRedirects; set => followRedirects = value; }
}
