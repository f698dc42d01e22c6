using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A connected stream socket that carries text messages, each framed as a FramedMessage (a
/// four-byte length, then the UTF-8 text).
/// </summary>
class SocketConnection : IStringSource
{
    public Socket ConnectedSocket { get; protected set; }

    public SocketConnection() { }

    public SocketConnection(Socket socket)
    {
        ConnectedSocket = socket;
    }

    /// <summary>
    /// A send may take fewer bytes than offered, so the loop sends the rest. Sends must not
    /// overlap, or frames from two calls can interleave.
    /// </summary>
    public async Task SendAsync(string text)
    {
        byte[] bytes = new FramedMessage(text).ToBytes();
        int sent = 0;
        while (sent < bytes.Length)
            sent += await ConnectedSocket.SendAsync(new ArraySegment<byte>(bytes, sent, bytes.Length - sent), SocketFlags.None);
    }

    public Task<string> ReadTextAsync() => ReadTextAsync(CancellationToken.None);

    public async Task<string> ReadTextAsync(CancellationToken ct)
    {
        // The header comes first, then exactly its length of payload.
        MessageHeader header = MessageHeader.FromBytes(await ReadExactlyAsync(MessageHeader.HeaderSize, ct));
        byte[] payload = await ReadExactlyAsync((int)header.Length, ct);
        return FramedMessage.FromHeaderAndBytes(header, payload).Text;
    }

    private async Task<byte[]> ReadExactlyAsync(int count, CancellationToken ct)
    {
        byte[] buffer = new byte[count];
        int read = 0;
        while (read < count)
        {
            int n = await ConnectedSocket.ReceiveAsync(new Memory<byte>(buffer, read, count - read), SocketFlags.None, ct);
            // Zero bytes means the peer closed; it is reported as a connection reset.
            if (n == 0)
                throw new SocketException((int)SocketError.ConnectionReset);
            read += n;
        }
        return buffer;
    }
}
