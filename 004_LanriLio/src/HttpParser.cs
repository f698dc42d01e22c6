/*
 * Turns the native parser's callbacks into a managed HttpMessage and three events. messageBeginCb
 * resets the per-message state and creates a new HttpMessage. The URL, status, body, header-field
 * and header-value callbacks append their byte chunks, because one piece of data can arrive split
 * across several calls. The first header-field chunk raises RequestLineComplete with the URL, and
 * messageCompleteCb attaches the body and raises MessageComplete. A handler that clears Continue
 * makes the begin or request-line callback return -1 to the native parser.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

internal partial class HttpParser
{
    /// <summary>
    /// The three low bytes of the packed version fill the format slots, highest byte first; for
    /// example, 0x00020901 gives 2, 9, 1.
    /// </summary>
    public static string Version
    {
        get
        {
            uint version = GetParserVersion();
            return string.Format(ResourceStrings.Lookup(32297), (version >> 16) & 255u, (version >> 8) & 255u, version & 255u);
        }
    }

    //
    // private methods relating to using libhttpparser
    //

    private int messageBeginCb(ref ParserInfo request)
    {
        // Sender is the object behind the GCHandle that the native state carries in handle.
        var evt = new EventArgs2<SlotIndex>
        {
            Sender = GCHandle.FromIntPtr(request.handle).Target,
            Value = request.Code
        };
        if (MessageBegin != null)
        {
            MessageBegin(this, evt);
        }
        // A handler can reject the message; -1 is returned before any state is reset.
        if (!evt.Continue)
        {
            return -1;
        }

        // This reset keeps chunks left over from the previous message from being appended to the
        // new one.
        _request = new HttpMessage();
        _fieldIndex = _valueIndex = 0;
        _url = null;
        _status = null;
        _body = null;
        _finishedHeaders = false;
        return 0;
    }

    private int urlCb(ref ParserInfo request, byte[] data, uint len)
    {
        // The first chunk is kept as it is, and later chunks are joined into a new array; for
        // example, 3 bytes followed by 4 bytes gives a 7-byte URL.
        if (_url == null)
        {
            _url = data;
        }
        else
        {
            var large = new byte[_url.Length + data.Length];
            _url.CopyTo(large, 0);
            data.CopyTo(large, _url.Length);
            _url = large;
        }

        return 0;
    }

    private int statusCb(ref ParserInfo request, byte[] data, uint len)
    {
        if (_status == null)
        {
            _status = data;
        }
        else
        {
            var large = new byte[_status.Length + data.Length];
            _status.CopyTo(large, 0);
            data.CopyTo(large, _status.Length);
            _status = large;
        }

        return 0;
    }

    private int bodyCb(ref ParserInfo request, byte[] data, uint len)
    {
        if (_body == null)
        {
            _body = data;
        }
        else
        {
            var large = new byte[_body.Length + data.Length];
            _body.CopyTo(large, 0);
            data.CopyTo(large, _body.Length);
            _body = large;
        }

        return 0;
    }

    private int headerFieldCb(ref ParserInfo request, byte[] data, uint len)
    {
        // This runs on the first field chunk of a message, before any FinishHeaders call, so
        // RequestLineComplete fires with the code and the URL, or "" if no URL chunk came.
        if (_fieldIndex == 0 && !_finishedHeaders)
        {
            var value = Tuple.Create(request.Code, _url == null ? "" : Encoding.ASCII.GetString(_url));
            var evt = new EventArgs2<Tuple<SlotIndex, string>>
            {
                Sender = GCHandle.FromIntPtr(request.handle).Target,
                Value = value
            };
            RequestLineComplete?.Invoke(this, evt);
            if (!evt.Continue)
            {
                return -1;
            }
        }

        // Equal counts mean the previous field already has its value, so this chunk starts a new
        // field; otherwise it continues the current one.
        if (_fieldIndex == _valueIndex)
        {
            _fieldIndex++;
            // With an array length of 4, the fourth field makes _fieldIndex 4, so the three
            // complete pairs go into Headers and slot 0 is reused. _finishedHeaders then stops
            // RequestLineComplete from firing again.
            if (_fieldIndex == _headerFields.Length)
            {
                // we've got all headers we can hold
                FinishHeaders();
                _fieldIndex = 1;
                _valueIndex = 0;
            }
            // Clearing the slot stops the new field from being appended to stale bytes.
            _headerFields[_fieldIndex - 1] = null;
        }

        var buffField = _headerFields[_fieldIndex - 1];
        if (buffField == null)
        {
            _headerFields[_fieldIndex - 1] = data;
        }
        else
        {
            // store the data
            var big = new byte[buffField.Length + data.Length];
            buffField.CopyTo(big, 0);
            // order is important
            data.CopyTo(big, buffField.Length);

            _headerFields[_fieldIndex - 1] = big;
        }
        return 0;
    }

    private int headerValueCb(ref ParserInfo request, byte[] data, uint len)
    {
        // The first value chunk after a new field catches _valueIndex up to _fieldIndex, and
        // further chunks of the same value append to that slot.
        if (_valueIndex != _fieldIndex)
        {
            _valueIndex++;
            _headerValues[_valueIndex - 1] = null;
        }

        var buffValue = _headerValues[_valueIndex - 1];
        if (buffValue == null)
        {
            _headerValues[_valueIndex - 1] = data;
        }
        else
        {
            var big = new byte[buffValue.Length + data.Length];
            buffValue.CopyTo(big, 0);
            data.CopyTo(big, buffValue.Length);
            _headerValues[_valueIndex - 1] = big;
        }

        return 0;
    }

    private int messageCompleteCb(ref ParserInfo request)
    {
        // Body stays null when no body chunk arrived.
        _request.Body = _body;
        if (MessageComplete != null)
        {
            var evt = new EventArgs2<HttpMessage>
            {
                Sender = GCHandle.FromIntPtr(request.handle).Target,
                Value = _request
            };
            // Continue is not checked here, so this callback returns 0 whatever a handler sets.
            MessageComplete(this, evt);
        }
        return 0;
    }

    private Dictionary<string, string> BuildHeaders()
    {
        // Only the _valueIndex pairs that have both a field and a value are read, and a repeated
        // header name keeps its last value.
        var headers = new Dictionary<string, string>(_valueIndex);
        // iterate the headers and store
        var hn = 0;
        while (hn < _valueIndex)
        {
            headers[Encoding.ASCII.GetString(_headerFields[hn])] =
                Encoding.ASCII.GetString(_headerValues[hn]);
            hn++;
        }
        return headers;
    }

    private void FinishHeaders()
    {
        _request.Headers = BuildHeaders();
        _finishedHeaders = true;
    }

    internal class EventArgs2<T>
    {
        public object Sender;
        public T Value;
        /// <summary>
        /// Continue defaults to true; only the message-begin and request-line paths read it.
        /// </summary>
        public bool Continue = true;
    }

    #region Events
    public event EventHandler<EventArgs2<SlotIndex>> MessageBegin;

    /// <summary>
    /// Value pairs the message's Code with the URL decoded as ASCII.
    /// </summary>
    public event EventHandler<EventArgs2<Tuple<SlotIndex, string>>> RequestLineComplete;

    public event EventHandler<EventArgs2<HttpMessage>> MessageComplete;

    #endregion
}
