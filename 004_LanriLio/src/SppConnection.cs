/*
 * Manages one Bluetooth SPP (RFCOMM serial) link for a device known to PkSppDeviceProvider.
 * ConnectAsync opens the socket under a timeout, a ChunkReader then pushes each received chunk
 * through OnReceived into DeliverMessage, and SendBytesAsync writes to the same socket. A
 * PollingLoop, whose callback asks the provider to dispose this device, is started and stopped by
 * ShutdownAsync, DisconnectAsync and adapter state events, and every path that stops it also
 * closes the socket through ReconnectAsync. _connectionLock serialises those monitor changes,
 * _reconnectLock serialises closes, and _status_monitor_started records whether ShutdownAsync last
 * turned monitoring on. The BluetoothController acquired in the constructor is released only
 * through Dispose.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Android.Bluetooth;
using LanriLio.Util;
using Nito.AsyncEx;

/// <summary>
/// DroidSppDevice
/// </summary>
internal class SppConnection : ProtocolDevice, IDisposable
{
    /// <summary>
    /// TAG
    /// </summary>
    private const string TAG = "DroidSppDevice";
    /// <summary>
    /// Logger
    /// </summary>
    private static readonly Logger Logger = Logger.GetInstance(TAG, "BT");
    /// <summary>
    /// 繋いでいるBluetoothDevice
    /// </summary>
    public BluetoothDevice BluetoothDevice { get; private set; }
    /// <summary>
    /// 登録済みかどうか (the registry has given the device its id)
    /// </summary>
    public bool IsRegistered => ((DeviceBase)this).DeviceId != null;
    /// <summary>
    /// 繋いでいるSocket
    /// </summary>
    private BluetoothSocket Socket { get; set; }
    /// <summary>
    /// 繋いでいる際に処理を行うオブジェクト
    /// </summary>
    private ChunkReader SppReceiver { get; set; }
    /// <summary>
    /// 状態監視を行うループ
    /// </summary>
    private PollingLoop _statusMonitor;
    /// <summary>
    /// 再接続処理のロック
    /// </summary>
    private AsyncLock _reconnectLock = new AsyncLock();
    /// <summary>
    /// Bluetoothアダプタの状態を監視
    /// </summary>
    private BluetoothController _bluetoothController;
    /// <summary>
    /// デバイスのプロバイダ
    /// </summary>
    private PkSppDeviceProvider _provider;
    /// <summary>
    /// Connection周りのロック
    /// </summary>
    private readonly AsyncLock _connectionLock = new AsyncLock();
    /// <summary>
    /// 変更監視中かどうか
    /// </summary>
    private bool _status_monitor_started;
    /// <summary>
    /// 繋いでいる際に処理を行うオブジェクトへの参照を守るロック
    /// </summary>
    private readonly AsyncLock _receiverLock = new AsyncLock();
    /// <summary>
    /// 破棄済みかどうか
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Constructor
    /// </summary>
    public SppConnection(
        PkSppDeviceProvider provider,
        BluetoothDevice bluetoothDevice)
        : base(provider, bluetoothDevice?.Address.ToUpper())
    {
        // The address passed to the base is upper-cased; a null device gives a null address and a
        // null Name rather than an exception.
        this._provider = provider;
        this.BluetoothDevice = bluetoothDevice;
        Name = bluetoothDevice?.Name;

        // Acquire is paired with BluetoothController.Release in Dispose, and the handler
        // subscribed here stays attached until then.
        this._bluetoothController = BluetoothController.Acquire();
        this._bluetoothController.AdapterStateChanged += OnBondStateChanged;

        // Nothing here starts the loop; Start is called later from ShutdownAsync(true),
        // DisconnectAsync(true) and the adapter On transition.
        this._statusMonitor = new PollingLoop(PollAsync, AppConstants.PairingTimeout);
    }

    /// <summary>
    /// 接続対象デバイスを設定
    /// </summary>
    /// <param name="device">接続対象デバイス</param>
    public async Task Device(BluetoothDevice device)
    {
        using (await _connectionLock.LockAsync())
        {
            // The state is captured first because ShutdownAsync(false) clears
            // _status_monitor_started, and the captured value decides whether to restart
            // afterwards.
            var monitoring = _status_monitor_started;
            if (monitoring)
            {
                // Stopping also closes the socket, so no open connection outlives the device it
                // was made from.
                await ShutdownAsync(false);
            }

            this.BluetoothDevice?.Dispose();
            this.BluetoothDevice = device;

            if (monitoring)
            {
                // Monitoring restarts against the new device; if the new device is null,
                // ShutdownAsync returns early and the flag stays false.
                await ShutdownAsync(true);
            }
        }
    }

    /// <summary>
    /// 切断処理を実行
    /// </summary>
    /// <param name="resume">監視を再開するか</param>
    public async Task DisconnectAsync(bool resume)
    {
        using (await _connectionLock.LockAsync())
        {
            // Nothing is done unless monitoring was turned on through ShutdownAsync.
            if (!_status_monitor_started)
            {
                return;
            }

            if (resume)
            {
                // With resume the loop is started without touching the socket or the device.
                _statusMonitor.Start();
            }
            else
            {
                // Otherwise the loop stops, the socket closes, and the device is released and
                // cleared, so a later ConnectAsync throws InvalidOperationException until Device
                // sets a new one.
                await _statusMonitor.StopAsync();
                await ReconnectAsync();
                this.BluetoothDevice?.Dispose();
                this.BluetoothDevice = null;
            }
        }
    }

    /// <summary>
    /// 監視ループから呼ばれる処理
    /// </summary>
    private async Task PollAsync()
    {
        // Each run of the status loop hands this connection back to the provider for disposal.
        await _provider.DisposeDeviceAsync(this);
    }

    /// <summary>
    /// 監視の開始・停止
    /// </summary>
    /// <param name="enable">監視を開始するか</param>
    protected async Task ShutdownAsync(bool enable)
    {
        // With no device there is nothing to monitor, and the flag is left unchanged.
        if (this.BluetoothDevice == null)
        {
            return;
        }

        if (enable)
        {
            _statusMonitor.Start();
        }
        else
        {
            // Stopping waits for the loop, then closes the socket under the reconnect lock.
            await _statusMonitor.StopAsync();
            await ReconnectAsync();
        }
        _status_monitor_started = enable;
    }

    /// <summary>
    /// PauseAsync turns monitoring on through ShutdownAsync(true), while ResumeAsync below turns it
    /// off and closes the socket, both under the connection lock.
    /// </summary>
    protected override async Task PauseAsync()
    {
        using (await _connectionLock.LockAsync())
        {
            await ShutdownAsync(true);
        }
    }

    protected override async Task ResumeAsync()
    {
        using (await _connectionLock.LockAsync())
        {
            await ShutdownAsync(false);
        }
    }

    /// <summary>
    /// Bluetoothアダプタの状態変化イベント
    /// </summary>
    /// <param name="sender">send割り当て</param>
    /// <param name="args">state割り当て</param>
    private async void OnBondStateChanged(object sender, BluetoothController.AdapterStateChangedEventArgs args)
    {
        // As an async void handler its exceptions could not reach a caller, so they are caught and
        // logged here.
        try
        {
            using (await _connectionLock.LockAsync())
            {
                // Adapter changes are ignored while monitoring is off.
                if (!_status_monitor_started)
                {
                    return;
                }
                // Only the transitions to On and to TurningOff are acted on. All
                // other adapter changes are ignored.
                if ( ( args.NewState      == Android.Bluetooth.State.On )
                  && ( args.PreviousState != Android.Bluetooth.State.On ) )
                {
                    _statusMonitor.Start();
                }
                else if ( ( args.NewState      == Android.Bluetooth.State.TurningOff )
                       && ( args.PreviousState != Android.Bluetooth.State.TurningOff ) )
                {
                    // When the adapter starts turning off, the loop stops and the socket closes.
                    await _statusMonitor.StopAsync();
                    await ReconnectAsync();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(OnBondStateChanged)} Error is Occured : " + ex);
        }
    }

    /// <summary>
    /// BT接続
    /// </summary>
    public async Task ConnectAsync()
    {
        // A disposed connection is never reopened.
        if (this.disposed)
        {
            return;
        }

        // 接続先ソケットを置換
        this.Socket = this.BluetoothDevice?.CreateRfcommSocketToServiceRecord(PkSppDeviceProvider.SppUuid);

        // 接続ソケットがなければ
        if (this.Socket == null)
        {
            // 例外処理
            throw new InvalidOperationException("Socket not create error.");
        }

        // The one-shot timer (a period of -1 ms disables repeats) calls MonitorHandler after
        // AppConstants.WriteTimeout, closing the socket so a hanging connect ends and IsConnected
        // is then checked.
        Timer timer = null;
        try
        {
            // タイマー設定
            timer = new Timer(MonitorHandler, this, AppConstants.WriteTimeout, TimeSpan.FromMilliseconds(-1));
            // BT接続
            await this.Socket.ConnectAsync();
            // 一定時間でモニター解除
            timer.Dispose();

            // タイムアウトしていたら
            if (!this.Socket.IsConnected)
            {
                // 例外処理
                throw new TimeoutException();
            }
            // モニター解除
            timer = null;
        }
        catch (Exception)
        {
            // On any failure, including the TimeoutException above, the timer is disposed,
            // CloseAsync clears the socket and marks the device unreachable, and the original
            // exception is rethrown.
            timer?.Dispose();
            Logger.Debug(nameof(MonitorHandler) + " is called. {0}", this);
            await CloseAsync();
            throw;
        }

        Logger.Debug(nameof(MonitorHandler) + " is called. {0}", this);
        // 送受信オブジェクト設定
        this.SppReceiver = new ChunkReader(this.Socket.InputStream, 1024);
        this.SppReceiver.Received += OnReceived;
        // Activation happens only after a connected socket and its reader are in place.
        await ActivateAsync(null);
    }

    /// <summary>
    /// BT切断
    /// </summary>
    public async Task CloseAsync()
    {
        // もう接続ソケットがあれば
        if (this.Socket != null)
        {
            // Close errors are swallowed so the rest of the teardown, including marking the device
            // unreachable, still runs.
            try
            {
                // ソケットを切断
                this.Socket.Close();
            }
            catch (Exception) { }

            Logger.Debug("Socket cut connect : {0}", this);
            this.Socket = null;
        }


        if (this.SppReceiver != null)
        {
            // 送受信オブジェクトのevent解放
            this.SppReceiver.Received -= OnReceived;
            // Only the event is detached; the reader's loop ends when its pending read fails or
            // returns zero bytes.
            this.SppReceiver = null;
        }

        // These steps run whether or not a socket existed, so a second close still reports the
        // device unreachable and resumes the loop.
        await SetReachableAsync(false, null);
        _statusMonitor.Resume();

    }

    /// <summary>
    /// 再接続処理のロック下でBT切断
    /// </summary>
    public async Task ReconnectAsync()
    {
        // It closes and does not reopen; the lock keeps closes from the monitor paths and adapter
        // events from interleaving.
        using (await _reconnectLock.LockAsync())
        {
            await CloseAsync();
        }
    }

    /// <summary>
    /// 受信時に処理する関数
    /// </summary>
    /// <param name="sender">send割り当て</param>
    /// <param name="message">受信データ割り当て</param>
    private async void OnReceived(object sender, byte[] message)
    {
        // DeliverMessage's task is not awaited, so the lock covers only building the message and
        // starting delivery, and ObserveExceptions receives the task.
        using(var locker = await _receiverLock.LockAsync())
        {
            TaskExtensions2.ObserveExceptions(DeliverMessage(new ReceivedDataMessage(DeviceId, message)), true);
        }
    }

    /// <summary>
    /// 送信処理
    /// </summary>
    /// <param name="message">送信データ</param>
    internal override async Task SendBytesAsync(byte[] message)
    {
        try
        {
            // A null Socket, before connect or after close, also lands in the catch below.
            await this.Socket.OutputStream.WriteAsync(message, 0, message.Length);
            await this.Socket.OutputStream.FlushAsync();
        }
        catch (Exception ex)
        {
            Logger.Warning(string.Format("[SPP-SEND-ERROR] Failed to send data ... {0}\n{1}", message, ex));
            // Every write or flush failure reaches callers as a LanriLioException wrapping a
            // TimeoutError.
            throw new LanriLioException(new TimeoutError(string.Format("SPP Socket write error : {0}", message), true));
        }
    }

    /// <summary>
    /// リソースの破棄
    /// </summary>
    /// <param name="disposing">dipose命令の経由を判断</param>
    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls are no-ops.
        if (this.disposed)
        {
            return;
        }
        if (disposing)
        {
            // Only the adapter subscription and the controller are released here; once disposed is
            // set, ConnectAsync returns without opening anything.
            if (this._bluetoothController != null)
            {
                this._bluetoothController.AdapterStateChanged -= OnBondStateChanged;
                BluetoothController.Release();
                this._bluetoothController = null;
            }
        }
        this.disposed = true;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
    }

    /// <summary>
    /// 接続タイムアウト時にソケットを閉じる
    /// </summary>
    private void MonitorHandler(object state)
    {
        // Runs on a thread-pool thread from the Timer in ConnectAsync; the null check covers a
        // socket already cleared by CloseAsync.
        this.Socket?.Close();
    }

    /// <summary>
    /// 受信時にイベントを実施する
    /// </summary>
    private class ChunkReader
    {
        public event EventHandler<byte[]> Received;

        private readonly System.IO.Stream _inputStreamImpl;
        private byte[] _readBuffer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputStream">受信データを読み込むストリーム</param>
        /// <param name="bufferSize">バッファのサイズ</param>
        public ChunkReader(Stream inputStream, int bufferSize = 1024)
        {
            _inputStreamImpl = inputStream;
            _readBuffer = new byte[bufferSize];
            // The first read starts at once, so constructing the reader begins the receive loop.
            this._inputStreamImpl.BeginRead(_readBuffer, 0, _readBuffer.Length, onReadBytes, null);
        }

        /// <summary>
        /// 受信データの取得とイベント実行
        /// </summary>
        /// <param name="ar"></param>
        private void onReadBytes(IAsyncResult ar)
        {
            var bytes = 0;
            try
            {
                // Any EndRead failure, such as after the socket closes, ends the loop without
                // raising anything.
                bytes = this._inputStreamImpl.EndRead(ar);
            }
            catch (Exception)
            {
                // 読み込みがキャンセルされていたりすると、数ミリ秒経過後に例外が発生する
                // 次の受信が出来なくても問題ないため例外は無視する
                return;
            }

            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null invoke.
            var e = this.Received;
            if (bytes > 0 && e != null)
            {
                // Each chunk gets its own exact-length array because _readBuffer is reused by the
                // next read; a 300-byte read into the 1024-byte buffer yields a 300-byte array.
                var newBuffer = new byte[bytes];
                Buffer.BlockCopy(_readBuffer, 0, newBuffer, 0, bytes);
                e(this, newBuffer);
            }

            // 次の受信を行う
            if (bytes > 0)
            {
                // A zero-byte read means end of stream and stops the loop; chunks read while no
                // handler is attached are dropped, but reading continues.
                this._inputStreamImpl.BeginRead(_readBuffer, 0, _readBuffer.Length, onReadBytes, null);
            }
        }
    }
}
