/*
 * Browses the local network over mDNS for one service type and raises ServiceFound for each
 * matching service a host reports. StartAsync launches an unbounded PTR scan with a cancellation
 * token, and StopAsync cancels it and waits for it to end. Both run under one AsyncLock, so start
 * and stop never interleave. The resolver calls OnResolveOptionsResolved per host, which builds a
 * ServiceRecord with endpoint, instance name and TXT entries. IsRunning gates starting twice,
 * stopping when idle, and late callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zeroconf;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;
using LanriLio.Util;



internal class ZeroconfDiscovery : IServiceBrowser
{

    /// <summary>
    /// Suffix appended to the constructor's type, so type "_x._tcp" gives Service "_x._tcp.local.".
    /// </summary>
    private const string HUE_SERVICE_TYPE = "local.";

    private static readonly Logger log = Logger.GetInstance(ResourceStrings.Lookup(28777), ResourceStrings.Lookup(7670));

    /// <summary>
    /// Throws on invalid UTF-8 instead of substituting characters, which lets the TXT loop fall
    /// back to raw bytes.
    /// </summary>
    private static Encoding StrictEncoding = new UTF8Encoding(false, true);

    private AsyncLock AsyncLock;

    private CancellationTokenSource CancellationSource;
    private Task ScanTask;

    private bool _Active;
    public bool IsRunning
    {
        get { return _Active; }
        private set { this._Active = value; }
    }

    public event EventHandler<ServiceRecord> ServiceFound;
    public event EventHandler<ServiceRecord> ServiceLost;

    private string _Service;
    public string Service
    {
        get { return _Service; }
        set { this._Service = value; }
    }

    private string _Clause;
    private string QueryClause
    {
        get
        {
            return _Clause;
        }

        set
        {
            _Clause = value;
        }
    }

    public ZeroconfDiscovery(string type)
    {
        AsyncLock = new AsyncLock();
        QueryClause = type;
        Service = $"{type}.{HUE_SERVICE_TYPE}";
    }

    protected virtual void OnStarting()
    {
    }

    protected virtual void OnStopped()
    {
    }

    public async Task StartAsync()
    {
        using (await AsyncLock.LockAsync())
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("The scanning operation has already been started");
            }

            OnStarting();

            try
            {
                IsRunning = true;
                CancellationSource = new CancellationTokenSource();

                // An infinite scan time keeps the resolver running until StopAsync cancels the
                // token.
                var options = new ResolveOptions(Service)
                {
                    AllowOverlappedQueries = true,
                    ScanTime = Timeout.InfiniteTimeSpan,
                    ScanQueryType = ScanQueryType.Ptr,
                };

                // The task is stored, not awaited, so StartAsync returns while scanning continues;
                // results arrive through the callback.
                ScanTask = ZeroconfResolver.ResolveAsync(
                    options, OnResolveOptionsResolved, CancellationSource.Token);
            }
            catch (Exception)
            {
                // Roll back the running state so a later StartAsync can try again, then rethrow.
                IsRunning = false;
                CancellationSource.Dispose();
                CancellationSource = null;
                OnStopped();

                throw;
            }
        }
    }

    public async Task StopAsync()
    {
        using (await AsyncLock.LockAsync())
        {
            if (!IsRunning)
            {
                return;
            }

            // Cancel first, then await ScanTask so the scan has really ended before the state is
            // cleared.
            CancellationSource.Cancel();

            try
            {
                // Wait for task to handle the cancellation request
                await ScanTask;
            }
            catch (OperationCanceledException)
            {
                // Task was cancelled, but this exception is expected
            }
            finally
            {
                // Runs whether the task ended by cancellation or by another exception; other
                // exceptions still reach the caller after this cleanup.
                IsRunning = false;

                CancellationSource.Dispose();
                CancellationSource = null;

                OnStopped();
            }
        }
    }

    void OnResolveOptionsResolved(IZeroconfHost host)
    {
        // Callbacks can still arrive once stopping has begun, so results are dropped when not
        // running.
        if (IsRunning)
        {
            try
            {
                foreach (var service in host.Services.Values)
                {
                    // Only services whose name matches the full Service string exactly are
                    // reported.
                    if (Service == service.Name)
                    {
                        var deviceArgs = new ServiceRecord
                        {
                            Endpoint = new IPEndPoint(IPAddress.Parse(host.IPAddress), service.Port),
                            ServiceName = service.InstanceName,
                            ServiceType = QueryClause,
                        };

                        foreach (var configs in service.RawProperties)
                        {
                            foreach (var config in configs)
                            {
                                // A key with no value removes any entry already set for it.
                                if (config.Value.Value == null)
                                {
                                    deviceArgs.Txt.Remove(config.Key);
                                }
                                else
                                {
                                    try
                                    {
                                        var configValue = config.Value.GetString(StrictEncoding);
                                        deviceArgs.Txt.Set(config.Key, configValue);
                                    }
                                    catch (DecoderFallbackException)
                                    {
                                        // Values that are not valid UTF-8 are stored as their raw
                                        // bytes instead.
                                        deviceArgs.Txt.Set(
                                            config.Key, config.Value.Value.ToArray());
                                    }
                                }
                            }
                        }

                        ServiceFound?.Invoke(this, deviceArgs);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as an unparsable IP address, is logged and ends processing of
                // this host's remaining services.
                log.Error($"Caught exception during Resolver Zeroconf discovery: {e}");
            }
        }
        else
        {
            log.Debug($"Ignoring service discovered after stopping: {host.DisplayName}");
        }
    }
}
