/*
 * Mirrors the native parser's state record and callback table for interop, and unpacks the state's
 * two bit-packed words through read-only properties. Field order and sizes have to match the
 * native layout, because the struct is passed by reference and read back after native calls.
 */
using System;

partial class HttpParser
{
    private struct ParserInfo
    {
        /// <summary>
        /// Bit layout: bits 0-1 are the kind, 2-9 HttpMajor, 10-16 HttpMinor, 17-23 Major, 24-30
        /// Depth, and 31 UpgradeFlag.
        /// </summary>
        uint flags2;
        public uint offset;
        public ulong length;
        public ushort port;
        public ushort sequence;
        /// <summary>
        /// Bit layout: bits 0-15 are Size, 16-23 Code, 24-30 Method, and 31 IsUpgrade.
        /// </summary>
        uint flags;
        public IntPtr handle;


        public MessageKind ParseType
        {
            // Example: flags2 = 0x6 gives kind 2 (Kind2), and (0x6 >> 2) & 255 gives an HttpMajor
            // of 1.
            get { return (MessageKind)(flags2 & 3); }
        }

        public uint HttpMajor
        {
            get { return ((flags2 >> 2) & 255); }
        }

        public uint HttpMinor
        {
            get { return ((flags2 >> 10) & 127); }
        }

        public uint Major
        {
            get { return ((flags2 >> 17) & 127); }
        }

        public uint Depth
        {
            get { return (flags2 >> 24) & 127; }
        }

        public bool UpgradeFlag
        {
            get { return (flags2 >> 31) != 0; }
        }

        public uint Size
        {
            get { return (flags & 0xFFFF); }
        }

        public SlotIndex Code
        {
            get { return (SlotIndex)((flags >> 16) & 255); }
        }

        public HttpMethodType Method
        {
            // The 7-bit field can hold 0-127, but only 0-32 have names in HttpMethodType.
            get { return (HttpMethodType)((flags >> 24) & 0x7F); }
        }

        public bool IsUpgrade
        {
            get { return (flags >> 31) != 0; }
        }

    }

    /// <summary>
    /// Each delegate is marshalled as a function pointer in declaration order, so this order must
    /// match the native callback table.
    /// </summary>
    private struct ParserCallbacks
    {
        public ParseCallback MessageBegin;
        public DataCallback Url;
        public DataCallback Status;
        public DataCallback HeaderField;
        public DataCallback HeaderValue;
        public ParseCallback HeadersComplete;
        public DataCallback Body;
        public ParseCallback MessageComplete;
        public ParseCallback ChunkHeader;
        public ParseCallback ChunkComplete;
    }

    /// <summary>
    /// The two kind bits can hold 0-3, and only 0-2 are named here.
    /// </summary>
    public enum MessageKind
    {
        Kind0,
        Kind1,
        Kind2
    }

    public enum HttpMethodType
    {
        Method0,
        Method1,
        Method2,
        Method3,
        Method4,
        Method5,
        Method6,
        Method7,
        Method8,
        Method9,
        Method10,
        Method11,
        Method12,
        Method13,
        Method14,
        Method15,
        Method16,
        Method17,
        Method18,
        Method19,
        Method20,
        Method21,
        Method22,
        Method23,
        Method24,
        Method25,
        Method26,
        Method27,
        Method28,
        Method29,
        Method30,
        Method31,
        Method32
    }
}
