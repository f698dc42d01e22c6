/*
 * Writes and parses the fixed four-byte prefix that carries a message's payload length, which
 * FramedMessage uses when it builds and reads frames.
 */
using System.IO;

class MessageHeader
{
    public static int HeaderSize = 4;

    private uint length;
    public uint Length
    {
        get
        {
            return length;
        }

        set
        {
            length = value;
        }
    }

    public MessageHeader()
    {

    }

    public byte[] ToBytes()
    {
        using (var ms = new MemoryStream())
        {
            using (var bw = new BinaryWriter(ms))
            {
                // BinaryWriter writes the uint as four little-endian bytes, which matches
                // HeaderSize of 4; a length of 300 becomes 2C 01 00 00.
                bw.Write(Length);

                return ms.ToArray();
            }
        }
    }

    public static MessageHeader FromBytes(byte[] headerBytes)
    {
        if (headerBytes.Length != HeaderSize)
        {
            throw new System.ArgumentException(@"Wrong header given for file message.");
        }

        using (var ms = new MemoryStream(headerBytes))
        {
            using (var reader = new BinaryReader(ms))
            {
                return new MessageHeader
                {
                    Length = reader.ReadUInt32()
                };
            }
        }
    }
}
