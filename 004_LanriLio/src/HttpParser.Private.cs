partial class HttpParser
{
    // parser data handed to the native parser
    private ParserInfo _parser;
    // callbacks handed to the native parser
    private ParserCallbacks _parserSettings;
    /// <summary>
    /// Recreated in messageBeginCb so state from a previous message never leaks into the next.
    /// </summary>
    private HttpMessage _request;
    // index of the header field currently being written
    private int _fieldIndex;
    // index of the header value currently being written
    private int _valueIndex;
    /// <summary>
    /// Field and value slots pair by index; the field index equals the value index or is one ahead.
    /// </summary>
    private byte[][] _headerFields;
    private byte[][] _headerValues;
    private byte[] _url;
    private byte[] _body;
    private byte[] _status;
    private bool _finishedHeaders;
}
