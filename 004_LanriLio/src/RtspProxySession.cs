using System;
using System.Threading.Tasks;
using RtspProxy;
using LanriLio;
using LanriLio.Util;
using Nito.AsyncEx;

/// <summary>
/// One relay session: an RTSP client to the source stream feeding an RTSP server for the requesting
/// client.
/// </summary>
class RtspProxySession
{
    private static readonly Logger logger = Logger.GetInstance(ResourceStrings.Lookup(9203), ResourceStrings.Lookup(7670));

    public event EventHandler Stopped;

    public string Name { get; set; }
    public Uri EndpointUri { get; set; }
    public Uri RemoteUri { get; set; }
    public Uri ProxyUri { get; set; }

    /// <summary>
    /// サーバーRTSP-Clinet、クライアントRTSP-Serverでプロキシを開始する
    /// </summary>
    public async Task Start(string remoteAddress, string password)
    {
        bool started = false;
        try
        {
            // The lock serializes Start and Stop so state changes cannot interleave.
            using (await rtspLock.LockAsync())
            {
                if (status != SessionState.Idle)
                {
                    throw new InvalidOperationException(ResourceStrings.Lookup(14821));
                }
                // Starting marks the session as not Idle, so a failure part-way still lets Stop
                // tear down.
                status = SessionState.Starting;
                started = true;

                // The client must connect first because the server is built on top of it.
                connectClientRtspServer();
                listenServerRtspClient(remoteAddress, password);
                status = SessionState.Running;

                logger.Debug(ResourceStrings.Lookup(9185));
            }
        }
        catch (Exception)
        {
            // Runs after the lock is released; it stops whichever parts were created, then
            // rethrows.
            if (started)
            {
                await Stop();
            }
            throw;
        }
    }

    /// <summary>
    /// プロキシを停止する
    /// </summary>
    public async Task Stop()
    {
        using (await rtspLock.LockAsync())
        {
            // Stopping an idle session does nothing, so repeated calls raise Stopped only
            // once.
            if (status == SessionState.Idle)
            {
                return;
            }
            status = SessionState.Idle;

            rtspServerThread?.Stop(false);
            rtspClientThread?.Stop(false);
            // Raised while the lock is held, so a handler calling Start or Stop would wait on it.
            Stopped?.Invoke(this, EventArgs.Empty);
        }
    }

    private readonly AsyncLock rtspLock = new AsyncLock();

    private enum SessionState
    {
        Idle,
        Starting,
        Running,
    }

    private SessionState status = SessionState.Idle;
    private RtspClient rtspClientThread;
    private RtspServer rtspServerThread;

    private void debug(string message, params object[] parameters)
    {
        logger.Debug(message, parameters);
    }

    private void connectClientRtspServer()
    {
        // Both client and server get 50000 to 51000 as their port range.
        rtspClientThread = new RtspClient(RemoteUri, new Rtsp.RtspUtils.LogDebug(debug), 50000, 51000);

        bool isConnected = rtspClientThread.Connect();
        if (!isConnected)
        {
            throw new LanriLioException(new LanriLioError(string.Format(ResourceStrings.Lookup(9131), RemoteUri), true));
        }
    }

    private void listenServerRtspClient(string serverRtspClientIpAddr, string serverRtspClientPassword)
    {
        // The viewer reaches the relay at EndpointUri; the session name is the relay id.
        rtspServerThread = new RtspServer(rtspClientThread, EndpointUri, Name, new Rtsp.RtspUtils.LogDebug(debug), 50000, 51000);
        rtspServerThread.StartListen(serverRtspClientIpAddr, serverRtspClientPassword);
    }
}
