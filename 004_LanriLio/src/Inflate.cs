/// <summary>
/// Decodes a compressed bit stream made of blocks into bytes. Inflate.Decompress pumps an
/// InflateStream, which reads block headers and Huffman-coded symbols through a BitReader and keeps
/// the last 32769 output bytes in an OutputWindow so back-references can be copied. InflateStream
/// works as a pull-based state machine: blockType, storedRemaining, copyRemaining and copyDistance
/// persist between Read calls, so a block or a match can be split across caller buffers.
/// HuffmanTables supplies the fixed trees and builds dynamic trees from code lengths read in each
/// block header. The file ends with delegate, enum and interface declarations for connection,
/// session, transport, discovery, location and peer services, none implemented here.
/// </summary>
internal class IntList {
    private int[] items;
    private int count;
    public int Count {
        get {
            return this.count;
        }
    }
    public int this[int index] {
        get {
            return this.items[index];
        }
    }
    public IntList() {
        this.items = new int[16];
    }
    /// <summary>
    /// When the backing array is full, it is replaced by one of double the length (16, 32, 64,
    /// ...), so appends are amortized constant time. Returns the index the value was stored at,
    /// which is the count before the increment.
    /// </summary>
    public int Add(int value) {
        if (this.count == this.items.Length) {
            int[] grown = new int[this.count * 2];
            global::System.Array.Copy(this.items, 0, grown, 0, this.count);
            this.items = grown;
        }
        this.items[this.count] = value;
        return this.count++;
    }
    /// <summary>
    /// Returns a copy trimmed to Count, so later calls to Add do not change the returned array.
    /// </summary>
    public int[] ToArray() {
        int[] result = new int[this.count];
        global::System.Array.Copy(this.items, 0, result, 0, this.count);
        return result;
    }
}
/// <summary>
/// A node in a decoding tree. An internal node has IsLeaf false and is followed through Left on a 0
/// bit and Right on a 1 bit, as DecodeSymbol does. A leaf's Value is the decoded symbol.
/// </summary>
internal sealed class HuffmanNode {
    internal bool IsLeaf;
    internal ushort Value;
    internal HuffmanNode Left;
    internal HuffmanNode Right;
}
/// <summary>
/// Tree pair for a coded block. Literals decodes literal bytes, the end-of-block symbol 256 and
/// length symbols. Distances decodes the distance symbol that follows each length.
/// </summary>
internal sealed class HuffmanTrees {
    internal HuffmanNode Literals;
    internal HuffmanNode Distances;
}
internal sealed class Inflate {
    /// <summary>
    /// Copies the whole decoded stream from input to output in chunks of up to 4096 bytes. It stops
    /// when InflateStream.Read returns 0, which happens only after the final block has ended.
    /// Neither stream is closed or flushed here.
    /// </summary>
    public static void Decompress(global::System.IO.Stream input, global::System.IO.Stream output) {
        byte[] buffer = new byte[4096];
        Inflate.InflateStream inflater = new Inflate.InflateStream(input);
        int read;
        while ((read = inflater.Read(buffer, 0, buffer.Length)) > 0) {
            output.Write(buffer, 0, read);
        }
    }
    public sealed class InflateStream {
        /// <summary>
        /// Block type codes compared against the 4-bit header field read in ReadBlockHeader. Symbol
        /// 256 ends a coded block, and 285 is the highest symbol treated as a match length.
        /// </summary>
        private const int StoredBlock = 4;
        private const int FixedBlock = 7;
        private const int DynamicBlock = 13;
        private const int EndOfBlock = 256;
        private const int MaxLengthSymbol = 285;
        private Inflate.BitReader reader;
        private HuffmanTrees trees;
        private bool isFinalBlock;
        private int storedRemaining;
        private bool isFinished;
        private int copyRemaining;
        private bool blockDone;
        /// <summary>
        /// History of the most recent decoded bytes. Every byte handed to the caller is also
        /// written here so later matches can refer back to it.
        /// </summary>
        private Inflate.OutputWindow window = new Inflate.OutputWindow(32769);
        /// <summary>
        /// A blockType of -1 means no block is open, which makes Read fetch the next header. A
        /// copyDistance of -1 means no match has been decoded yet.
        /// </summary>
        private int blockType = -1;
        private int copyDistance = -1;
        public InflateStream(global::System.IO.Stream input) {
            this.reader = new Inflate.BitReader(input);
        }
        /// <summary>
        /// Fills up to count bytes, opening a new block whenever blockType is -1. A ReadBlockData
        /// result of 0 means the current block is exhausted, so blockType is reset and the loop
        /// reads the next header. Returns fewer than count bytes only once the final block has
        /// ended, and 0 on every later call.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            if (count == 0 || this.isFinished) {
                return 0;
            }
            int total = 0;
            while (total < count) {
                while (this.blockType < 0 && !this.isFinished) {
                    this.isFinished = !this.ReadBlockHeader();
                }
                if (this.isFinished) {
                    break;
                }
                int read = this.ReadBlockData(buffer, offset + total, count - total);
                if (read > 0) {
                    total += read;
                } else {
                    this.blockType = -1;
                }
            }
            return total;
        }
        /// <summary>
        /// Returns false only when the block read before carried the final flag, which ends the
        /// stream. Otherwise it reads a 1-bit final flag and then a 4-bit type. For a stored block,
        /// the rest of the current byte is dropped first; the 16-bit length is the raw field XORed
        /// with a fixed constant.
        /// </summary>
        private bool ReadBlockHeader() {
            if (this.isFinalBlock) {
                return false;
            }
            this.isFinalBlock = this.reader.ReadBits(1) > 0;
            this.blockType = this.reader.ReadBits(4);
            if (this.blockType == StoredBlock) {
                this.reader.AlignToByte();
                this.storedRemaining = this.reader.ReadBits(16) ^ 32214;
                this.trees = null;
                this.blockDone = true;
            } else if (this.blockType == FixedBlock) {
                this.storedRemaining = 0;
                // All fixed blocks share one prebuilt tree pair from HuffmanTables.
                this.trees = HuffmanTables.FixedTrees;
                this.blockDone = false;
            } else if (this.blockType == DynamicBlock) {
                HuffmanCode[] literalLengths;
                HuffmanCode[] distanceLengths;
                // Dynamic blocks carry their own code lengths in the header, and the trees are
                // rebuilt from them for each block.
                this.ReadDynamicTrees(this.reader, out literalLengths, out distanceLengths);
                this.storedRemaining = 0;
                this.trees = HuffmanTables.BuildTrees(literalLengths, distanceLengths);
                this.blockDone = false;
            }
            return true;
        }
        /// <summary>
        /// For stored blocks, copies raw bytes up to the smaller of the request and
        /// storedRemaining, and returns 0 once storedRemaining reaches 0. For coded blocks, it
        /// first finishes any match left from the previous call, then decodes symbols until count
        /// runs out or symbol 256 arrives. Setting blockDone makes later calls return 0, so Read
        /// moves on to the next header. The result is the number of bytes written from the starting
        /// offset.
        /// </summary>
        private int ReadBlockData(byte[] buffer, int offset, int count) {
            int start = offset;
            if (this.blockType == StoredBlock) {
                if (this.storedRemaining > 0) {
                    int chunk = global::System.Math.Min(count, this.storedRemaining);
                    this.reader.ReadBytes(buffer, offset, chunk);
                    this.window.WriteBytes(buffer, offset, chunk);
                    this.storedRemaining -= chunk;
                    offset += chunk;
                }
                return offset - start;
            }
            if (this.blockDone) {
                return 0;
            }
            if (this.copyRemaining > 0) {
                this.CopyMatch(buffer, ref offset, ref count);
            }
            while (count > 0) {
                int symbol = DecodeSymbol(this.reader, this.trees.Literals);
                this.blockDone = symbol == EndOfBlock;
                if (this.blockDone) {
                    break;
                }
                // Symbols below 256 are literal bytes. Symbols from 257 to 285 start a match of
                // ReadLength bytes at the distance decoded right after.
                if (symbol < EndOfBlock) {
                    buffer[offset++] = (byte)symbol;
                    this.window.WriteByte((byte)symbol);
                    count -= 1;
                } else if (symbol <= MaxLengthSymbol) {
                    int length = ReadLength(this.reader, symbol);
                    this.copyDistance = ReadDistance(this.reader, this.trees.Distances);
                    // A distance must be at least 1 and may reach back no further than the window
                    // or the start of the output. For example, after 10 bytes of output, a
                    // distance of 11 throws.
                    if (this.copyDistance <= 0 || this.copyDistance > this.window.capacity || this.copyDistance > this.window.totalWritten) {
                        throw new global::System.IO.InvalidDataException("Invalid match distance.");
                    }
                    this.copyRemaining = length;
                    this.CopyMatch(buffer, ref offset, ref count);
                }
            }
            return offset - start;
        }
        /// <summary>
        /// Emits up to count bytes of the pending match. ReadRecent returns at most copyDistance
        /// bytes, so when the length exceeds the distance the chunk repeats: distance 3 and length
        /// 7 over "abc" give abc, abc, a, which is "abcabca". If count is smaller than
        /// copyRemaining, the rest waits for the next call. Re-reading at the same distance still
        /// lands on the right bytes, because the window has advanced by exactly what was emitted.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count) {
            int remaining = global::System.Math.Min(this.copyRemaining, count);
            byte[] chunk = this.window.ReadRecent(this.copyDistance, global::System.Math.Min(remaining, this.copyDistance));
            // Both counters are reduced up front by the full amount this call emits, which never
            // exceeds count.
            count = count - remaining;
            this.copyRemaining = this.copyRemaining - remaining;
            while (remaining > chunk.Length) {
                global::System.Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset = offset + chunk.Length;
                remaining -= chunk.Length;
                this.window.WriteBytes(chunk, 0, chunk.Length);
            }
            global::System.Array.Copy(chunk, 0, buffer, offset, remaining);
            offset = offset + remaining;
            this.window.WriteBytes(chunk, 0, remaining);
        }
        /// <summary>
        /// Decodes and discards count bytes in steps of up to 1024. Returns true if all of them
        /// were skipped and false if the stream ended first. A count of 0 or less returns true
        /// without reading.
        /// </summary>
        public bool SkipBytes(int count) {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = this.Read(buffer, 0, global::System.Math.Min(1024, count))) > 0) {
                count -= read;
            }
            return count <= 0;
        }
        /// <summary>
        /// Decodes and discards everything up to the end of the final block, after which Read
        /// returns 0.
        /// </summary>
        public void Drain() {
            byte[] buffer = new byte[1024];
            do {
            } while (this.Read(buffer, 0, 1024) > 0);
        }
        /// <summary>
        /// Walks from the root, one bit per level. Stepping onto a missing child means the bits
        /// match no code, which throws.
        /// </summary>
        private static int DecodeSymbol(Inflate.BitReader bits, HuffmanNode node) {
            while (node != null && !node.IsLeaf) {
                node = bits.ReadBits(1) > 0 ? node.Right : node.Left;
            }
            if (node == null) {
                throw new global::System.IO.InvalidDataException("Invalid Huffman code.");
            }
            return node.Value;
        }
        /// <summary>
        /// HuffmanTables maps the length symbol to a base value and an extra-bit count. The extra
        /// bits are read low bit first and added to the base.
        /// </summary>
        private static int ReadLength(Inflate.BitReader bits, int symbol) {
            int baseValue, extraBits;
            HuffmanTables.LengthBaseAndExtra(symbol, out baseValue, out extraBits);
            if (extraBits > 0) {
                return baseValue + bits.ReadBits(extraBits);
            }
            return baseValue;
        }
        /// <summary>
        /// Decodes a distance symbol, then adds its extra bits to the base from the DistanceBase
        /// and DistanceExtra tables, indexed by that symbol.
        /// </summary>
        private static int ReadDistance(Inflate.BitReader bits, HuffmanNode tree) {
            int symbol = DecodeSymbol(bits, tree);
            int baseValue = HuffmanTables.DistanceBase[symbol];
            int extraBits = HuffmanTables.DistanceExtra[symbol];
            if (extraBits <= 0) {
                return baseValue;
            }
            return baseValue + bits.ReadBits(extraBits);
        }
        /// <summary>
        /// The header gives 257 to 288 literal/length lengths, 1 to 32 distance lengths, and 4 to
        /// 19 code-length code lengths of 3 bits each. A small tree built from the last group
        /// decodes one run-length coded sequence covering both alphabets. That sequence is split:
        /// the first literalCount entries belong to literals and the rest to distances. AssignCodes
        /// then derives each code from its length.
        /// </summary>
        private void ReadDynamicTrees(Inflate.BitReader bits, out HuffmanCode[] literalLengths, out HuffmanCode[] distanceLengths) {
            int literalCount = bits.ReadBits(5) + 257;
            int distanceCount = bits.ReadBits(5) + 1;
            int codeLengthCount = bits.ReadBits(4) + 4;
            int[] order = HuffmanTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            // Code-length code lengths arrive in the permuted order from HuffmanTables.CodeLengthOrder. Entries
            // not sent stay 0.
            for (int i = 0; i < codeLengthCount; i++) {
                codeLengths[order[i]] = bits.ReadBits(3);
            }
            HuffmanNode codeTree = HuffmanTables.BuildTree(HuffmanTables.CodesFromLengths(codeLengths));
            int[] lengths = ReadCodeLengths(bits, codeTree, literalCount + distanceCount);
            literalLengths = new HuffmanCode[literalCount];
            for (int i = 0; i < literalCount; i++) {
                literalLengths[i].Length = lengths[i];
            }
            HuffmanTables.AssignCodes(literalLengths);
            distanceLengths = new HuffmanCode[distanceCount];
            for (int i = 0; i < distanceCount; i++) {
                distanceLengths[i].Length = lengths[i + literalCount];
            }
            HuffmanTables.AssignCodes(distanceLengths);
        }
        /// <summary>
        /// Symbols 0 to 15 are lengths taken as they are. Symbol 16 repeats the previous length 3
        /// to 6 times. Symbols 17 and 18 skip 3 to 10 and 11 to 138 entries, which stay 0 because
        /// the new array starts zeroed. A run that would pass count throws, and so does 16 at index
        /// 0, since it has no previous length.
        /// </summary>
        private static int[] ReadCodeLengths(Inflate.BitReader bits, HuffmanNode tree, int count) {
            int[] lengths = new int[count];
            int index = 0;
            while (index < count) {
                int symbol = DecodeSymbol(bits, tree);
                if (symbol < 16) {
                    lengths[index] = symbol;
                } else if (symbol == 16) {
                    int repeat = bits.ReadBits(2) + 3;
                    if (index == 0 || index + repeat > count) {
                        throw new global::System.IO.InvalidDataException("Invalid code length repeat.");
                    }
                    for (int i = 0; i < repeat; i++) {
                        lengths[index + i] = lengths[index - 1];
                    }
                    // The shared index++ below adds the last step. For example, index 5 with
                    // repeat 4 fills 5 to 8, and the next index is 9.
                    index += repeat - 1;
                } else if (symbol == 17) {
                    int repeat = bits.ReadBits(3) + 3;
                    if (index + repeat > count) {
                        throw new global::System.IO.InvalidDataException("Invalid code length repeat.");
                    }
                    index += repeat - 1;
                } else if (symbol == 18) {
                    int repeat = bits.ReadBits(7) + 11;
                    if (index + repeat > count) {
                        throw new global::System.IO.InvalidDataException("Invalid code length repeat.");
                    }
                    index += repeat - 1;
                }
                index++;
            }
            return lengths;
        }
    }
    /// <summary>
    /// Reads bits low bit first from bytes pulled one at a time. bitBuffer holds bitCount loaded
    /// bits, of which bitOffset are already consumed. bitPosition counts every bit consumed,
    /// including bits dropped by AlignToByte and whole bytes read by ReadBytes.
    /// </summary>
    private sealed class BitReader {
        private uint bitBuffer;
        private int bitOffset;
        private int bitCount;
        private global::System.IO.Stream stream;
        internal long bitPosition;
        internal BitReader(global::System.IO.Stream source) {
            this.stream = source;
        }
        /// <summary>
        /// Loads whole bytes until enough unconsumed bits are present, masks out count bits, then
        /// either empties the buffer or shifts out consumed bits. After each call fewer than 8 bits
        /// remain unconsumed. Example: with bitCount 8, bitOffset 5 and count 7, needed is 4, so
        /// one byte loads (bitCount 16), the value is bits 5 to 11, and bitOffset becomes 12. The
        /// buffer then shifts by 12, leaving 4 bits at offset 0.
        /// </summary>
        internal int ReadBits(int count) {
            this.bitPosition += count;
            int needed = count - (this.bitCount - this.bitOffset);
            while (needed > 0) {
                // At the end of the stream ReadByte returns -1, and the checked conversion to uint
                // throws OverflowException instead of loading bits.
                this.bitBuffer |= checked((uint)this.stream.ReadByte()) << this.bitCount;
                this.bitCount += 8;
                needed -= 8;
            }
            int value = (int)(this.bitBuffer >> this.bitOffset) & ((1 << count) - 1);
            this.bitOffset += count;
            if (this.bitCount == this.bitOffset) {
                this.bitCount = this.bitOffset = 0;
                this.bitBuffer = 0u;
                return value;
            }
            if (this.bitOffset >= 8) {
                this.bitBuffer >>= this.bitOffset;
                this.bitCount -= this.bitOffset;
                this.bitOffset = 0;
            }
            return value;
        }
        /// <summary>
        /// Drops the fewer than 8 unconsumed bits, which are the rest of the current byte, so the
        /// next read starts on a byte boundary.
        /// </summary>
        internal void AlignToByte() {
            if (this.bitCount != this.bitOffset) {
                this.bitPosition += this.bitCount - this.bitOffset;
            }
            this.bitCount = this.bitOffset = 0;
            this.bitBuffer = 0u;
        }
        /// <summary>
        /// Bypasses bitBuffer. In a stored block it runs after the aligned 16-bit length read,
        /// which leaves the buffer empty, so no bits are skipped.
        /// </summary>
        internal void ReadBytes(byte[] buffer, int offset, int count) {
            // Stream.Read may return fewer bytes than requested, so it is called until count
            // bytes have arrived. Only the bytes actually read advance bitPosition.
            while (count > 0) {
                int read = this.stream.Read(buffer, offset, count);
                if (read <= 0) {
                    throw new global::System.IO.EndOfStreamException();
                }
                this.bitPosition += read << 3;
                offset += read;
                count -= read;
            }
        }
    }
    /// <summary>
    /// Circular history buffer. position is the next write index and wraps to 0 at capacity.
    /// totalWritten counts every byte ever written, so the distance check can reject references to
    /// before the start of the output.
    /// </summary>
    private sealed class OutputWindow {
        private byte[] buffer;
        private int position;
        internal int capacity;
        internal long totalWritten;
        internal OutputWindow(int size) {
            this.capacity = size;
            this.buffer = new byte[size];
        }
        internal void WriteByte(byte value) {
            this.buffer[this.position++] = value;
            if (this.position >= this.capacity) {
                this.position = 0;
            }
            this.totalWritten += 1;
        }
        /// <summary>
        /// There are three cases. A count at or above capacity keeps only the last capacity bytes,
        /// starting at index 0. A write that passes the end is split: with capacity 10, position 8
        /// and count 5, 2 bytes go to indices 8 and 9, 3 go to 0 to 2, and position becomes 3. Any
        /// other write is one copy.
        /// </summary>
        internal void WriteBytes(byte[] source, int offset, int count) {
            this.totalWritten += count;
            if (count >= this.capacity) {
                global::System.Array.Copy(source, offset + count - this.capacity, this.buffer, 0, this.capacity);
                this.position = 0;
                return;
            }
            if (this.position + count > this.capacity) {
                int first = this.capacity - this.position;
                int second = this.position + count - this.capacity;
                global::System.Array.Copy(source, offset, this.buffer, this.position, first);
                global::System.Array.Copy(source, offset + first, this.buffer, 0, second);
                this.position = second;
                return;
            }
            global::System.Array.Copy(source, offset, this.buffer, this.position, count);
            this.position += count;
            if (this.position == this.capacity) {
                this.position = 0;
            }
        }
        /// <summary>
        /// Returns length bytes starting distance bytes before position. CopyMatch keeps length at
        /// or below distance, so the bytes never pass position. Example: with capacity 10, position
        /// 3, distance 5 and length 4, tail is 2, so indices 8 and 9 are copied, then 0 and 1.
        /// </summary>
        internal byte[] ReadRecent(int distance, int length) {
            byte[] result = new byte[length];
            if (this.position >= distance) {
                global::System.Array.Copy(this.buffer, this.position - distance, result, 0, length);
                return result;
            }
            int tail = distance - this.position;
            if (tail >= length) {
                global::System.Array.Copy(this.buffer, this.capacity - tail, result, 0, length);
                return result;
            }
            global::System.Array.Copy(this.buffer, this.capacity - tail, result, 0, tail);
            global::System.Array.Copy(this.buffer, 0, result, tail, length - tail);
            return result;
        }
    }
}
internal delegate global::System.Threading.Tasks.Task MessageHandler2(global::LanriLio.Message message);
internal interface IStringSource {
    global::System.Threading.Tasks.Task<string> ReadTextAsync();
    global::System.Threading.Tasks.Task<string> ReadTextAsync(global::System.Threading.CancellationToken ct);
}
internal interface IConnectionClient {
    global::System.Threading.Tasks.Task ConfigureAsync(global::LanriLio.Config c);
    global::System.Threading.Tasks.Task ConnectAsync();
    global::System.Threading.Tasks.Task DisconnectAsync();
    void Reset();
    bool IsConnected {
        get;
    }
    /// <summary>
    /// MessageReceived is a Func-based event whose handlers return a Task to the code raising it,
    /// unlike StateChanged and Closed, which are plain EventHandler events.
    /// </summary>
    event global::System.Func<object, ConnectionClosedEventArgs, global::System.Threading.Tasks.Task> MessageReceived;
    event global::System.EventHandler<ConnectionClosedEventArgs> StateChanged;
    event global::System.EventHandler<global::System.EventArgs> Closed;
    global::System.Threading.Tasks.Task SendAsync(global::LanriLio.Message message);
}
/// <summary>
/// Each member carries the int value shown, so casting to int yields 0, 1000 or 4000 directly.
/// </summary>
internal enum RetryDelay : int {
    Immediate = 0,
    Short = 1000,
    Long = 4000,
}
internal interface IMessageSession {
    global::System.Threading.Tasks.Task ApplyConfigAsync(global::LanriLio.Config c);
    global::System.Threading.Tasks.Task RunAsync(global::System.Threading.CancellationToken ct);
    global::System.Threading.Tasks.Task StopAsync();
    global::System.Threading.Tasks.Task SendMessageAsync(global::LanriLio.Message message);
    /// <summary>
    /// These callbacks are settable Func properties rather than events, so a plain assignment
    /// replaces any handler set earlier.
    /// </summary>
    global::System.Func<global::LanriLio.Network.ClientClosedEventArgs, global::System.Threading.Tasks.Task> ClientClosed {
        get;
        set;
    }
    global::System.Func<global::System.Threading.Tasks.Task> Reconnected {
        get;
        set;
    }
    global::System.Func<MessageEnvelope, global::System.Threading.Tasks.Task> MessageArrived {
        get;
        set;
    }
    bool IsReady {
        get;
    }
    bool IsEncrypted {
        get;
    }
}
internal interface IByteTransport {
    bool IsOpen {
        get;
    }
    global::System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int count);
    global::System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, global::System.Threading.CancellationToken cancellationToken);
    global::System.Threading.Tasks.Task ConnectAsync(string host, int port);
    void Close();
    void Flush();
    global::System.Net.IPEndPoint LocalEndPoint {
        get;
    }
    void SetNoDelay(bool noDelay);
}
internal interface IServiceDiscoverySession {
    event global::System.EventHandler<NetworksChangedArgs> ServiceDiscovered;
    event global::System.EventHandler<global::System.EventArgs> SearchCompleted;
    bool CanSearch();
    void StartSearch();
    void StopSearch();
    global::System.Collections.Generic.IList<NetworkInterfaceInfo> GetServices();
}
internal interface IServiceAdvertiser {
    event global::System.EventHandler<global::System.Collections.Generic.IList<NetworkInterfaceInfo>> ServicesChanged;
    event global::System.EventHandler<global::System.EventArgs> Refreshed;
    void Advertise();
    void Withdraw();
    bool IsAdvertising();
    global::System.Collections.Generic.IList<NetworkInterfaceInfo> GetAdvertised();
}
internal interface IServiceBrowserFactory {
    IServiceBrowser CreateBrowser(string serviceType);
}
internal interface IServiceBrowser {
    event global::System.EventHandler<ServiceRecord> ServiceFound;
    event global::System.EventHandler<ServiceRecord> ServiceLost;
    global::System.Threading.Tasks.Task StartAsync();
    global::System.Threading.Tasks.Task StopAsync();
}
internal interface ILocationProvider {
    global::System.Threading.Tasks.Task<global::LanriLio.Bridge.Location.Location> GetLocationAsync();
}
internal interface ILocationTracker {
    uint Interval {
        get;
    }
    bool IsTracking {
        get;
    }
    event global::System.EventHandler<global::LanriLio.Bridge.Location.Location> LocationChanged;
    global::System.Threading.Tasks.Task<global::LanriLio.Bridge.Location.Location> GetLastLocationAsync();
    global::System.Threading.Tasks.Task StartTrackingAsync();
    global::System.Threading.Tasks.Task StopTrackingAsync();
    global::System.Threading.Tasks.Task SetIntervalAsync(uint interval);
    global::System.Threading.Tasks.Task<bool> RequestPermissionAsync();
}
internal interface IPeerManager : IAdapterSession {
    /// <summary>
    /// Callers that omit single pass false.
    /// </summary>
    global::System.Threading.Tasks.Task ConnectPeerAsync(DeviceBase peer, bool immediate, bool single = false);
    global::System.Threading.Tasks.Task DisconnectPeerAsync(DeviceBase peer);
    global::System.Threading.Tasks.Task SetPeerEnabledAsync(DeviceBase peer, bool enabled);
    DeviceBase GetPeerById(string id);
    DeviceBase GetPeerByName(string name);
    bool ContainsPeer(SortedJsonObject peer);
    global::System.Threading.Tasks.Task RemovePeerAsync(string id);
    void AddAddress(string address);
    void ForgetAddress(string address);
    void StartDiscovery();
    void StopDiscovery();
}
