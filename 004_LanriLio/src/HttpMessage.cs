/*
 * Holds one parsed HTTP message, with its header map, body bytes, slot code, endpoints and flags;
 * HttpParser creates it when a message begins and fills in its headers and body.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;

internal class HttpMessage
{
    public string RawText;
    public Dictionary<string, string> Headers = new Dictionary<string, string>();
    public byte[] Body;
    public SlotIndex Request;
    public int ContentLength;
    public int StatusCode;
    public int Port;
    public bool KeepAlive;
    public bool Chunked;
    public IPEndPoint LocalEndPoint;
    public IPEndPoint RemoteEndPoint;
    public Uri Uri;
    public NameValueCollection Query;
}
