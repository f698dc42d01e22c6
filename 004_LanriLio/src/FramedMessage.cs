/*
 * Frames a UTF-8 text message for a stream by putting a MessageHeader that holds the payload's
 * byte length in front of the encoded bytes. Outgoing messages are built from text, which sets the
 * header length, and are turned into bytes with ToBytes. Incoming messages are rebuilt from a
 * header that has already been parsed plus the payload, after checking that the two agree.
 */
using System;
using System.IO;

class FramedMessage
{
    private MessageHeader header;
    public MessageHeader Header
    {
        get
        {
            return header;
        }

        set
        {
            header = value;
        }
    }

    private readonly byte[] bytes;
    private byte[] Bytes
    {
        get
        {
            return bytes;
        }
    }
    private readonly string text;
    public string Text
    {
        get
        {
            return text;
        }
    }

    public FramedMessage(string messageText) : this(messageText, System.Text.Encoding.UTF8.GetBytes(messageText))
    {
    }

    protected FramedMessage(string messageText, byte[] messageBytes)
    {
        bytes       = messageBytes;
        text        = messageText;
        // Length counts encoded bytes, not characters: "héllo" gives 6, not 5.
        Header      = new MessageHeader()
        {
            Length = Convert.ToUInt32(messageBytes.Length)
        };
    }

    public byte[] ToBytes()
    {
        using (var ms = new MemoryStream())
        {
            using (var bw = new BinaryWriter(ms))
            {
                var headerBytes = Header.ToBytes();
                // The header goes first, then the payload, so a reader can take
                // MessageHeader.HeaderSize bytes, learn the length and then read exactly that many
                // more.
                bw.Write(headerBytes);
                bw.Write(Bytes);

                return ms.ToArray();
            }
        }
    }

    public static FramedMessage FromHeaderAndBytes(MessageHeader messageHeader, byte[] messageBytes)
    {
        // A mismatch throws, so the returned message starts out with a header that matches its
        // payload.
        if ((uint)messageHeader.Length != messageBytes.Length)
        {
            throw new ArgumentException(@"Wrong header given for file message.");
        }

        using (var ms = new MemoryStream(messageBytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                return new FramedMessage(System.Text.Encoding.UTF8.GetString(messageBytes), messageBytes)
                {
                    Header = messageHeader
                };
            }
        }
    }
}
