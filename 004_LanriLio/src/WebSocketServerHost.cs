/*
 * Hosts a secure WebSocket server for UI connections and tries each port in a configured range
 * until one can be bound. Each attempt builds a new server with TLS 1.2, a server certificate and
 * a client-certificate callback taken from a PinnedCertificateValidator, and registers the
 * /uiconnection service. Each connection that the service creates is attached to the shared cache
 * host and channel router. One lock keeps start and stop from running at the same time, and Port
 * only means something while IsStarted is true.
 */
using System.Net;
using System.Security.Authentication;
using WebSocketSharp;
using WebSocketSharp.Server;
using LanriLio;
using LanriLio.UiConnection;
using LanriLio.Util;

class WebSocketServerHost
{
    private readonly static LanriLio.Util.Logger Log = LanriLio.Util.Logger.GetInstance(@"UiTransportListener", "Network");

    private WebSocketServer server;
    private readonly int    minPort;
    private readonly int    maxPort;

    private readonly string certificatePath;
    private readonly string certificatePassword;
    private readonly string trustedCertificatePath;

    private CacheHost      cacheHost;
    private ChannelRouter  router;

    public  readonly IPAddress    Address;

    public int Port
    {
        get
        {
            return port;
        }

        private set
        {
            port = value;
        }
    }
    private int port;
    public bool IsStarted
    {
        get
        {
            return isStarted;
        }

        private set
        {
            isStarted = value;
        }
    }
    private bool isStarted;

    public WebSocketServerHost(IPAddress address, int firstPort, int lastPort, string certPath, string certPassword, string trustedCertPath, CacheHost host, ChannelRouter channelRouter)
    {
        minPort                 = firstPort;
        maxPort                 = lastPort;
        certificatePath         = certPath;
        certificatePassword     = certPassword;
        trustedCertificatePath  = trustedCertPath;
        cacheHost               = host;
        router                  = channelRouter;
        Address                 = address;
    }

    /// <summary>
    /// Guards IsStarted, Port and server, so TryStart and Stop calls on different threads cannot
    /// interleave.
    /// </summary>
    private object syncRoot = new object();

    public bool TryStart()
    {
        lock (syncRoot)
        {
            // Repeated calls do no harm: a running server is reported as started without binding
            // again.
            if (IsStarted)
            {
                return true;
            }

            // Ports are tried in ascending order with both ends included. With 9000 and 9002, a
            // busy 9000 leads to 9001, and if all three are busy the method returns false. If
            // minPort is above maxPort, no port is tried.
            for (int candidatePort = minPort; candidatePort <= maxPort; candidatePort++)
            {
                IsStarted = StartServer(Address, candidatePort);
                if (IsStarted)
                {
                    Port = candidatePort;
                    Log.Info(string.Format(@"Started WebSocket server listening on: {0}:{1}", Address, Port));
                    break;
                }
            }

            return IsStarted;
        }
    }

    public void Stop()
    {
        lock (syncRoot)
        {
            if (!IsStarted)
            {
                return;
            }

            server.Stop();
            Log.Info(string.Format(@"Stopped WebSocket server listening on: {0}:{1}", Address, Port));
            IsStarted = false;
        }
    }

    private bool StartServer(IPAddress address, int candidatePort)
    {
        // Each attempt replaces the field with a new server, so after a successful start it holds
        // the running one, which Stop later stops.
        server = new WebSocketServer(address, candidatePort, true);
        server.AddWebSocketService<WebSocketUiConnection>(@"/uiconnection", AttachConnection);
        PinnedCertificateValidator validator = new PinnedCertificateValidator(certificatePath, certificatePassword, true, trustedCertificatePath);
        int certificateCount = validator.Certificates.Count;
        // The last certificate the validator loaded is presented as the server certificate.
        server.SslConfiguration.ServerCertificate = validator.Certificates[certificateCount - 1];
        server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
        server.SslConfiguration.ClientCertificateRequired = true;
        server.SslConfiguration.ClientCertificateValidationCallback = validator.ValidateServerCertificate;

        try
        {
            server.Start();
        }
        catch (System.InvalidOperationException vj) when (vj.Message == @"The server socket could not start listening.")
        {
            // Only this exact message counts as a busy port and lets the loop move on; any other
            // exception is logged and rethrown, which ends TryStart.
            Log.Debug(string.Format(@"Failed to start WebSocket server listening on: {0}:{1}", Address, candidatePort));
            return false;
        }
        catch (System.Exception vk)
        {
            Log.Error(string.Format(@"Failed to start WebSocket server listening on: {0}:{1}, Exception: {2}", Address, candidatePort, vk));
            throw;
        }
        return true;
    }

    private void AttachConnection(WebSocketUiConnection connection)
    {
        connection.Attach(cacheHost, router);
    }
}
