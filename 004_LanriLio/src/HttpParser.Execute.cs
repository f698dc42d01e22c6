using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Setting up the native parser and feeding it: one parser per connection, its callbacks the
/// handlers in HttpParser.cs. The source (the connection's socket) is what the events report as
/// their sender.
/// </summary>
partial class HttpParser
{
    private const int MaxHeaders = 64;

    [DllImport(AppConstants.HttpParserName, EntryPoint = "http_parser_init", CallingConvention = CallingConvention.Cdecl)]
    private static extern void http_parser_init(ref ParserInfo parser, MessageKind kind);

    [DllImport(AppConstants.HttpParserName, EntryPoint = "http_parser_execute", CallingConvention = CallingConvention.Cdecl)]
    private static extern UIntPtr http_parser_execute(ref ParserInfo parser, ref ParserCallbacks settings, byte[] data, UIntPtr len);

    [DllImport(AppConstants.HttpParserName, EntryPoint = "http_parser_version", CallingConvention = CallingConvention.Cdecl)]
    private static extern uint GetParserVersion();

    public HttpParser(object source, MessageKind kind)
    {
        _headerFields = new byte[MaxHeaders][];
        _headerValues = new byte[MaxHeaders][];
        _parserSettings = new ParserCallbacks
        {
            MessageBegin = messageBeginCb,
            Url = urlCb,
            Status = statusCb,
            HeaderField = headerFieldCb,
            HeaderValue = headerValueCb,
            HeadersComplete = headersCompleteCb,
            Body = bodyCb,
            MessageComplete = messageCompleteCb,
        };
        http_parser_init(ref _parser, kind);
        _parser.handle = GCHandle.ToIntPtr(GCHandle.Alloc(source));
    }

    ~HttpParser()
    {
        GCHandle.FromIntPtr(_parser.handle).Free();
    }

    /// <summary>
    /// Feeds count bytes of buffer to the parser and returns how many it took; fewer than count
    /// means the input was refused (bad request or a handler said stop).
    /// </summary>
    public int Parse(byte[] buffer, int count)
    {
        return (int)http_parser_execute(ref _parser, ref _parserSettings, buffer, (UIntPtr)count);
    }

    /// <summary>
    /// The request line and headers are complete: the message gets its target, method and declared
    /// body length (none without a Content-Length header).
    /// </summary>
    private int headersCompleteCb(ref ParserInfo request)
    {
        _request.RawText = _url == null ? "" : Encoding.ASCII.GetString(_url);
        _request.Request = request.Code;
        _request.ContentLength = request.length == ulong.MaxValue ? 0 : (int)request.length;
        FinishHeaders();
        return 0;
    }
}
