/*
 * Manages one outbound byte connection whose transport comes from a certificate provider, tracking
 * a Disconnected, Connecting or Connected state and running a background read loop that raises
 * events. An AsyncLock serialises ConnectAsync, StartReceivingAsync, StopAsync and
 * GetRemoteEndPointAsync, but it is released while the transport connects so that StopAsync can
 * cancel a pending attempt. Once connected, the receive loop copies each read into a fresh array
 * and raises DataReceived; a zero-byte read raises Disconnected and a read exception raises Error.
 * StopAsync cancels the loop, closes the transport, waits for the loop and resets state so the
 * instance can connect again. SendAsync writes straight to the current transport without taking
 * the lock.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using LanriLio.Util;

class SocketConnection2
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public event EventHandler<byte[]> DataReceived;

    public event EventHandler Disconnected;

    public event EventHandler<Exception> Error;

    public string Address { get; set; }

    public int Port { get; set; }

    /// <summary>
    /// Size of the single read buffer allocated when a receive loop starts, so changing it affects
    /// only the next loop.
    /// </summary>
    public int BufferSize { get; set; } = 1024;

    public ConnectionState State { get; private set; } = ConnectionState.Disconnected;
    private IByteTransport Transport { get; set; }

    public CertificateProviderBase Provider { get; set; } = CertificateProviderBase.Default;

    private static readonly Logger Logger = Logger.GetInstance(nameof(SocketConnection2), nameof(EventType.Socket));

    private readonly AsyncLock mutex = new AsyncLock();
    private Task _receiveTask;
    private CancellationTokenSource _cancellationTokenSource;

    public SocketConnection2()
    {
    }

    public SocketConnection2(string address, int port)
    {
        Address = address;
        Port = port;
    }

    public SocketConnection2(IPEndPoint endPoint)
    {
        Address = endPoint.Address.ToString();
        Port = endPoint.Port;
    }

    public SocketConnection2(CertificateProviderBase provider, string address, int port) : this(address, port)
    {
        Provider = provider;
    }

    public async Task<IPEndPoint> GetRemoteEndPointAsync()
    {
        using (await mutex.LockAsync())
        {
            if (State != ConnectionState.Connected)
                return null;

            return Transport.LocalEndPoint;
        }
    }

    /// <summary>
    /// Passing notify as false leaves the connection open with no read loop, and the caller then
    /// starts one with StartReceivingAsync. Throws if the state is not Disconnected.
    /// </summary>
    public async Task ConnectAsync(bool notify = true)
    {
        using (await mutex.LockAsync())
        {
            if (State != ConnectionState.Disconnected)
                throw new SocketException((int) SocketError.IsConnected);

            State = ConnectionState.Connecting;

            Transport = Provider.Resolve();
            Transport.SetNoDelay(true);
        }

        // The lock is not held across this await, so StopAsync can move a Connecting instance back
        // to Disconnected in the meantime.
        try
        {
            await Transport.ConnectAsync(Address, Port);
        }
        catch (Exception)
        {
            try
            {
                Transport.Flush();
            }
            catch (SocketException)
            {
            }

            using (await mutex.LockAsync())
            {
                State = ConnectionState.Disconnected;
            }

            throw;
        }

        using (await mutex.LockAsync())
        {
            if (!Transport.IsOpen)
            {
                // State is still Connecting only if StopAsync has not already flushed the
                // transport during the connect, so the flush runs once.
                if (State == ConnectionState.Connecting)
                {
                    try
                    {
                        Transport.Flush();
                    }
                    catch (SocketException)
                    {
                    }
                }

                State = ConnectionState.Disconnected;
                return;
            }

            State = ConnectionState.Connected;
            if (notify)
                StartReceiving();
        }
    }

    /// <summary>
    /// The caller must hold mutex. Throws if a loop already exists, because _receiveTask is cleared
    /// only by StopAsync.
    /// </summary>
    private void StartReceiving()
    {
        if (_receiveTask != null)
            throw new InvalidOperationException(ResourceStrings.Lookup(11219));

        if (State != ConnectionState.Connected)
            throw new SocketException((int) SocketError.NotConnected);

        _cancellationTokenSource = new CancellationTokenSource();
        _receiveTask = ReceiveLoopAsync();
    }

    public async Task StartReceivingAsync()
    {
        using (await mutex.LockAsync())
        {
            StartReceiving();
        }
    }

    public async Task StopAsync()
    {
        using (await mutex.LockAsync())
        {
            if (State == ConnectionState.Disconnected)
                return;

            if (State == ConnectionState.Connecting)
            {
                try
                {
                    Transport.Flush();
                }
                catch (SocketException)
                {
                }

                State = ConnectionState.Disconnected;
                return;
            }

            // Cancel first, then close the transport so that a read blocked in ReadAsync returns
            // and the awaited loop can finish.
            _cancellationTokenSource?.Cancel();
            try
            {
                Transport.Close();
            }
            catch (SocketException)
            {
            }

            try
            {
                if (_receiveTask != null)
                    await _receiveTask;
            }
            catch (InvalidOperationException)
            {
            }

            try
            {
                Transport.Flush();
            }
            catch (SocketException)
            {
            }

            // Clearing these lets StartReceiving run again after the next ConnectAsync.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            _receiveTask = null;
            State = ConnectionState.Disconnected;
        }
    }

    public Task SendAsync(byte[] data)
    {
        // Reads the property once so that the null check and the write use the same transport. A
        // null data array throws NullReferenceException at data.Length.
        IByteTransport transport = Transport;
        if (transport == null)
            throw new SocketException((int) SocketError.NotConnected);

        return transport.WriteAsync(data, 0, data.Length);
    }

    private async Task ReceiveLoopAsync()
    {
        byte[] buffer = new byte[BufferSize];
        IByteTransport transport = Transport;

        // Reads the field on each pass; StopAsync sets it to null only after awaiting this task.
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
            int read;
            try
            {
                read = await transport.ReadAsync(buffer, 0, buffer.Length, _cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                // Any read exception, including one raised by cancellation, is reported through
                // Error and ends the loop without raising Disconnected.
                SafeInvoke(ResourceStrings.Lookup(7648), () => Error?.Invoke(this, ex));
                break;
            }

            if (read == 0)
            {
                // A zero-length read after cancellation comes from a local stop, so Disconnected
                // is not raised.
                if (_cancellationTokenSource.IsCancellationRequested)
                    break;

                SafeInvoke(ResourceStrings.Lookup(11025), OnDisconnected);
                break;
            }

            // The copy lets handlers keep the array while buffer is reused on the next read; for
            // example, a read of 5 bytes into a 1024-byte buffer yields a 5-byte array.
            byte[] data = new byte[read];
            Buffer.BlockCopy(buffer, 0, data, 0, read);
            SafeInvoke(ResourceStrings.Lookup(11012), () => DataReceived?.Invoke(this, data));
        }
    }

    /// <summary>
    /// Logs handler exceptions instead of letting them end the receive loop.
    /// </summary>
    private void SafeInvoke(string name, Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Logger.Error(ResourceStrings.Lookup(11203) + name + ResourceStrings.Lookup(11261) + ex);
        }
    }

    private void OnDisconnected()
    {
        Disconnected?.Invoke(this, EventArgs.Empty);
    }
}
