/*
 * Exposes a location tracker as a panel device with two panels. The "op" panel has shutdown and
 * restart commands and a read-write heartbeat period. The "gps" panel has a read-only coordinates
 * object. OnStartAsync sets a 1000 interval, subscribes to LocationChanged, then calls
 * ShutdownAsync, which requests permission and either activates the device or marks it
 * unreachable. OnStopAsync clears the running flag, stops tracking and unsubscribes. Fixes reach
 * the panel through PublishLocation, pushed by the event or pulled by a coordinates refresh, while
 * one AsyncLock serializes start, ShutdownAsync and stop around the shared _updatesRunning flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanriLio.Bridge.Location;
using LanriLio.Bridge.Protocols.Builtin;
using LanriLio.Util;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;

internal class GeoLocationSensor : PanelDevice
{
    private static readonly Logger Log = Logger.GetInstance("LocationExt", "LocationExt");
    /// <summary>
    /// Not reentrant, so no code holding it may call another method that takes it; see
    /// OnStartAsync.
    /// </summary>
    private readonly AsyncLock _lock = new AsyncLock();

    private const string RootName = "Android";
    private const string ExtName = "Location";

    private readonly DeviceDesc _ext;

    public override DeviceDesc Description => _ext;
    public override string DeviceName => "location-provider";

    private readonly ILocationTracker _hbProvider;
    /// <summary>
    /// Set by OnStartAsync and cleared by OnStopAsync under _lock; ShutdownAsync does nothing while
    /// it is false.
    /// </summary>
    private bool _updatesRunning;

    /// <summary>
    /// The command and PVar delegates bound in the description are this instance's handlers, so the
    /// description only ever drives the tracker passed in here.
    /// </summary>
    public GeoLocationSensor(ILocationTracker provider, ProtocolBase protocol) : base(protocol, ExtName, "Location provider")
    {
        _hbProvider = provider;
        _ext = new DeviceDesc
        {
            Manufacturer = ExtName,
            Model = "Location provider",
            Category = DeviceCategory.Sensors,
            HwPanel = new Dictionary<string, Service>
            {
                {"op", new Service
                {
                    Commands = new Dictionary<string, Command>
                    {
                        {
                            "shutdown",
                            new Command
                            {
                                ExecAsync = CommandStopTracking
                            }
                        },
                        {
                            "restart",
                            new Command
                            {
                                ExecAsync = CommandStartTracking
                            }
                        }
                    },
                    PVars = new Dictionary<string, PVar>
                    {
                        {
                            "heartBeatPeriod",
                            new IntegerPVar(1000, null)
                            {
                                RefreshAsync = PVarRefreshHeartBeat,
                                Set = PVarSetHeartBeat,
                                Access = AccessMode.ReadWrite
                            }
                        }
                    }
                }},
                {"gps", new Service
                {
                    PVars = new Dictionary<string, PVar>
                    {
                        {
                            "coordinates",
                            new ObjectPVar
                            {
                                RefreshAsync = RefreshLocationAsync,
                                Access = AccessMode.Read,
                                Elements = new Dictionary<string, PVar>
                                {
                                    {"latitude", new DoublePVar(-90.0, 90.0) },
                                    {"longitude", new DoublePVar(-180.0, 180.0)},
                                    {"accuracy", new DoublePVar(0.0, null)}
                                }
                            }
                        }
                    }
                }}
            }
        };
    }

    #region command protocol handlers

    /// <summary>
    /// Backs the "shutdown" command and ignores its payload; only tracking stops, while the event
    /// subscription and _updatesRunning stay as they were.
    /// </summary>
    private async Task<JToken> CommandStopTracking(JObject obj)
    {
        await _hbProvider.StopTrackingAsync();
        return JValue.CreateUndefined();
    }

    /// <summary>
    /// Backs the "restart" command and ignores its payload.
    /// </summary>
    private async Task<JToken> CommandStartTracking(JObject obj)
    {
        await _hbProvider.StartTrackingAsync();
        return JValue.CreateUndefined();
    }

    #endregion

    /// <summary>
    /// Reports the tracker's current Interval by posting an update event rather than returning it;
    /// delivery is not awaited, so the returned task completes before the message goes out.
    /// </summary>
    private Task PVarRefreshHeartBeat()
    {
        TaskExtensions2.ObserveExceptions(DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "op",
            PVarName = "heartBeatPeriod",
            PVarValue = _hbProvider.Interval
        }), true);

        return Task.CompletedTask;
    }

    private async Task PVarSetHeartBeat(JToken arg)
    {
        // The explicit JToken-to-uint conversion throws for values that don't fit, such as -5, and
        // the interval is then left unchanged.
        await _hbProvider.SetIntervalAsync((uint)arg);
    }

    protected async Task RefreshLocationAsync()
    {
        var location = await _hbProvider.GetLastLocationAsync();
        // A fix is published only when latitude, longitude and accuracy are all present; otherwise
        // the refresh ends with no update.
        if (location.Latitude.HasValue && location.Longitude.HasValue && location.GeoAccuracy.HasValue)
        {
            PublishLocation(location);
        }
    }

    protected override async Task OnStartAsync()
    {
        // Start location updates
        using (await _lock.LockAsync())
        {
            await _hbProvider.SetIntervalAsync(1000u);

            // Removing before adding keeps exactly one subscription, so a repeated start does not
            // deliver each fix twice.
            _hbProvider.LocationChanged -= _hbProviderLocationCb;
            _hbProvider.LocationChanged += _hbProviderLocationCb;

            _updatesRunning = true;
        }

        // Called after the using block has released _lock, because ShutdownAsync takes the same
        // non-reentrant lock and would wait forever if called inside it.
        await ShutdownAsync();
    }

    public async Task ShutdownAsync()
    {
        using (await _lock.LockAsync())
        {
            // Do nothing when updates are not running
            if (!_updatesRunning) return;

            // Check permissions
            var permOk = await _hbProvider.RequestPermissionAsync();

            // A denied permission leaves the subscription in place but marks the device
            // unreachable instead of activating it.
            if (permOk)
            {
                await ActivateAsync(null);
            }
            else
            {
                await SetReachableAsync(false, null);
            }
        }
    }

    protected override async Task OnStopAsync()
    {
        // Stop location updates
        using (await _lock.LockAsync())
        {
            // Cleared first, so a ShutdownAsync waiting on this lock returns without activating.
            _updatesRunning = false;

            await _hbProvider.StopTrackingAsync();

            _hbProvider.LocationChanged -= _hbProviderLocationCb;
        }
    }

    /// <summary>
    /// The event path publishes without the completeness check that RefreshLocationAsync applies.
    /// </summary>
    private void _hbProviderLocationCb(object sender, Location e)
    {
        // Send the location
        PublishLocation(e);
    }

    protected void PublishLocation(Location location)
    {
        // Absent nullable values become JSON null, e.g. a fix without accuracy is sent with
        // "accuracy": null.
        var jsonArg = new JObject
        {
            ["latitude"] = location.Latitude,
            ["longitude"] = location.Longitude,
            ["accuracy"] = location.GeoAccuracy
        };

        TaskExtensions2.ObserveExceptions(DeliverMessage(new PanelPVarUpdateEvent(DeviceId)
        {
            PanelId = "gps",
            PVarName = "coordinates",
            PVarValue = jsonArg
        }), true);
    }
}
