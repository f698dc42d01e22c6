#define TALRATIX_LOG_VERBOSE

using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using LanriLio;
using Newtonsoft.Json.Linq;
using LanriLio.Util;
using ResultReceiver = Android.OS.ResultReceiver;

#pragma warning disable CA1416

/// <summary>
/// Exposes Android intent operations (broadcasts, services, receivers, package lookup) as device
/// commands, and forwards received broadcasts as device messages.
/// </summary>
class DroidDeviceHandler : AsyncDeviceBase 
{
    private const string DeviceTypeName = "DroidAppDevice";

    // Timeout for intent send result in seconds
    private const int ResultTimeoutSeconds = 10;
    
    private ForwardingReceiver receiver;
    private bool isFrozen;

    private const string ResultReceiverExtra = "com.dalvadex.droid.extra.RESULT_RECEIVER";

    private ForwardingReceiver Receiver { get => receiver; set => receiver = value; }
    public bool IsFrozen { get => isFrozen; set => isFrozen = value; }

    public DroidDeviceHandler(ProtocolBase protocol, string deviceId, SortedJsonObject hwId) : base(protocol, false)
    {
        DeviceId = deviceId;
        HwId = hwId;
    }

    private static readonly Logger Log = Logger.GetInstance(ResourceStrings.Lookup(36540), ResourceStrings.Lookup(7670));

    /// <summary>
    /// A broadcast that cannot be converted to JSON is dropped with a warning. Delivery is not
    /// awaited, so the receiver callback returns at once, and any fault from delivery is observed
    /// rather than left unobserved.
    /// </summary>
    public void HandleBroadcast(Intent intent)
    {
        JObject json;
        try
        {
            json = IntentJson.ToJObject(intent);
        }
        catch (Exception ex)
        {
            Log.Warning(ResourceStrings.Lookup(36349), intent, ex.Message);
            return;
        }

        TaskExtensions2.ObserveExceptions(base.DeliverMessage(new JsonEntry(DeviceId, json)), true);
    }

    private class ForwardingReceiver : BroadcastReceiver
    {
        private DroidDeviceHandler owner;

        private DroidDeviceHandler Owner { get => owner; set => owner = value; }
        
        public ForwardingReceiver(DroidDeviceHandler handler) { Owner = handler; }

        public override void OnReceive(Context context, Intent intent) => Owner.HandleBroadcast(intent);
    }

    private class ResultAwaiterReceiver : ResultReceiver
    {
        private TaskCompletionSource<JObject> resultSource = new TaskCompletionSource<JObject>();

        public ResultAwaiterReceiver(Handler handler) : base(handler) { }

        /// <summary>
        /// This runs on the main looper handler given at construction. If the bundle cannot be
        /// converted, the result code is still delivered without data.
        /// </summary>
        protected override void OnReceiveResult(int resultCode, Bundle resultData)
        {
            JObject result = new JObject();
            result[ResourceStrings.Lookup(18929)] = resultCode;
            if (resultData != null)
                try
                {
                    result[ResourceStrings.Lookup(6174)] = BundleJsonConverter.ToJsonObject(resultData);
                }
                catch (Exception ex)
                {
                    Log.Warning(ResourceStrings.Lookup(36349), resultData, ex.Message);
                }
            // Only the first result completes the task; later results are ignored.
            resultSource.TrySetResult(result);
        }

        /// <summary>
        /// This returns null on timeout rather than throwing, so callers must check for null. The
        /// delay task is not cancelled when the result wins.
        /// </summary>
        public async Task<JObject> WaitForResultAsync(TimeSpan timeout)
        {
            return (await Task.WhenAny(resultSource.Task, Task.Delay(timeout))) == resultSource.Task ? resultSource.Task.Result : null;
        }
    }

    /// <summary>
    /// Commands are matched by exact name. Any other name throws.
    /// </summary>
    protected override async Task<JToken> RunCommandAsync(ExecPanelProtocolCmdCommand command)
    {
        string cmdName = command.CmdName;
        if (cmdName == ResourceStrings.Lookup(36527)) return await StartServiceAsync(command.CmdParams);
        if (cmdName == ResourceStrings.Lookup(36568)) return await StopServiceAsync(command.CmdParams);
        if (cmdName == ResourceStrings.Lookup(36548)) return await SendBroadcastAsync(command.CmdParams);
        if (cmdName == ResourceStrings.Lookup(36598)) return await RegisterReceiverAsync(command.CmdParams);
        if (cmdName == ResourceStrings.Lookup(36583)) return await UnregisterReceiverAsync(command.CmdParams);
        if (cmdName == ResourceStrings.Lookup(36378)) return await GetPackageInfoAsync(command.CmdParams);
        throw new LanriLioException(new AuthenticationError(ResourceStrings.Lookup(36357) + command.CmdName + ResourceStrings.Lookup(7018), false));
    }

    private async Task<JToken> SendBroadcastAsync(JObject parameters)
    {
        if (parameters[ResourceStrings.Lookup(35753)]?.Type != JTokenType.Object) throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(36126), true));

        Intent intent = IntentJson.ToIntent((JObject)parameters[ResourceStrings.Lookup(35753)]);

        bool waitForResult = false;

        // If the option object or the flag is missing, the result is not awaited.
        if (parameters[ResourceStrings.Lookup(22126)]?.Type == JTokenType.Object) waitForResult = ((bool?)((JObject)parameters[ResourceStrings.Lookup(22126)])[ResourceStrings.Lookup(36412)]).GetValueOrDefault();

        ResultAwaiterReceiver resultReceiver = null;
        // The receiver is attached before the intent is sent, so a reply cannot arrive before
        // anything is listening.
        if (waitForResult)
        {
            resultReceiver = new ResultAwaiterReceiver(new Handler(AppHost.AppContext.MainLooper));
            intent.PutExtra(ResourceStrings.Lookup(36397), ToParcelableReceiver(resultReceiver));
        }
        AppHost.AppContext.SendBroadcast(intent);
        if (waitForResult)
        {
            JObject result = await resultReceiver.WaitForResultAsync(TimeSpan.FromSeconds(ResultTimeoutSeconds));
            if (result == null) throw new LanriLioException(new TimeoutError(string.Format(ResourceStrings.Lookup(36472), ResultTimeoutSeconds), true));
            return result;
        }

        // Undefined rather than null marks "no result requested".
        return JValue.CreateUndefined();
    }

    private async Task<JToken> StartServiceAsync(JToken parameters)
    {
        if (parameters[ResourceStrings.Lookup(35753)]?.Type != JTokenType.Object) throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(36126), true));

        Intent intent = IntentJson.ToIntent((JObject)parameters[ResourceStrings.Lookup(35753)]);

        bool waitForResult = false;

        if (parameters[ResourceStrings.Lookup(22126)]?.Type == JTokenType.Object) waitForResult = ((bool?)((JObject)parameters[ResourceStrings.Lookup(22126)])[ResourceStrings.Lookup(36412)]).GetValueOrDefault();

        ResultAwaiterReceiver resultReceiver = null;
        if (waitForResult)
        {
            resultReceiver = new ResultAwaiterReceiver(new Handler(AppHost.AppContext.MainLooper));
            intent.PutExtra(ResourceStrings.Lookup(36397), ToParcelableReceiver(resultReceiver));
        }
        
        ComponentName component = null;
        // From API 26 on, services cannot be started from the background, so a foreground start is
        // used. The started service then has to promote itself to the foreground.
        if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            component = AppHost.AppContext.StartForegroundService(intent);
        else
            component = AppHost.AppContext.StartService(intent);

        JObject response = new JObject();
        // This is null when no matching service was found.
        response[ResourceStrings.Lookup(36795)] = component?.FlattenToString();

        // The service start has already happened, so a timeout here throws even though the service
        // may be running.
        if (waitForResult)
        {
            JObject result = await resultReceiver.WaitForResultAsync(TimeSpan.FromSeconds(ResultTimeoutSeconds));
            if (result == null) throw new LanriLioException(new TimeoutError(string.Format(ResourceStrings.Lookup(36472), ResultTimeoutSeconds), true));
            response[ResourceStrings.Lookup(6572)] = result;
        }

        return response;
    }

    private Task<JToken> StopServiceAsync(JObject parameters)
    {
        if (parameters[ResourceStrings.Lookup(35753)]?.Type != JTokenType.Object) throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(36126), true));
        Intent intent = IntentJson.ToIntent((JObject)parameters[ResourceStrings.Lookup(35753)]);
        // Returns whether a running service was stopped.
        return Task.FromResult<JToken>(AppHost.AppContext.StopService(intent));
    }

    private Task<JToken> RegisterReceiverAsync(JObject parameters)
    {
        if (parameters[ResourceStrings.Lookup(9077)]?.Type != JTokenType.Object) throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(36126), true));

        IntentFilter intentFilter = IntentFilterJson.ToIntentFilter((JObject)parameters[ResourceStrings.Lookup(9077)]);
        // Only one receiver exists per handler, so a second registration fails until unregister.
        // The filter is parsed first, so a bad filter reports its own error instead.
        if (Receiver != null) throw new LanriLioException(new TimeoutError(ResourceStrings.Lookup(36145), true));
        
        Receiver = new ForwardingReceiver(this);
        // Callbacks run on the protocol's message handler rather than the main thread. The return
        // value is the current sticky intent matching the filter, or null.
        Intent intent = AppHost.AppContext.RegisterReceiver(Receiver, intentFilter, null, (Protocol as HandlerProtocol).MessageHandler);
        // The bridge's own services (the notification listener) broadcast locally, in this process.
        LocalBroadcastManager.GetInstance(AppHost.AppContext).RegisterReceiver(Receiver, intentFilter);

        // If the sticky intent cannot be converted, registration still stands and undefined is
        // returned.
        try
        {
            if (intent != null)
                return Task.FromResult<JToken>(IntentJson.ToJObject(intent));
        }
        catch (Exception ex)
        {
            Log.Warning(ResourceStrings.Lookup(36349), intent, ex.Message);
        }
        return Task.FromResult<JToken>(JValue.CreateUndefined());
    }

    private Task<JToken> UnregisterReceiverAsync(JObject parameters)
    {
        // The receiver was registered with both the context and the local manager, so it is
        // removed from both. When nothing is registered, this does nothing.
        if (Receiver != null)
        {
            AppHost.AppContext.UnregisterReceiver(Receiver);
            LocalBroadcastManager.GetInstance(AppHost.AppContext).UnregisterReceiver(Receiver);
            Receiver = null;
        }
        return Task.FromResult<JToken>(JValue.CreateUndefined());
    }

    private Task<JToken> GetPackageInfoAsync(JObject parameters)
    {
        if (parameters[ResourceStrings.Lookup(36166)]?.Type != JTokenType.String)
            throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(36210), false));
        
        string packageName = (string)parameters[ResourceStrings.Lookup(36166)];
        
        try
        {
            // Flag 0 requests only the basic package fields.
            PackageInfo info = AppHost.AppContext.PackageManager.GetPackageInfo(packageName, 0);

            return Task.FromResult<JToken>(
                new JObject
                {
                    [ResourceStrings.Lookup(36166)] = info.PackageName,
                    [ResourceStrings.Lookup(36207)] = info.VersionCode,
                    [ResourceStrings.Lookup(36507)] = info.VersionName,
                    [ResourceStrings.Lookup(36487)] = new JObject
                    {
                        [ResourceStrings.Lookup(20846)] = info.ApplicationInfo.Enabled
                    }
                } 
            );
        }
        catch (Android.Content.PM.PackageManager.NameNotFoundException)
        {
            throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(36535) + packageName + ResourceStrings.Lookup(30712), true));
        }
    }

    /// <summary>
    /// Writing the receiver to a parcel and reading it back gives a plain ResultReceiver that holds
    /// only the binder link to the source. The recipient therefore needs no access to the private
    /// subclass, and results still reach the source's OnReceiveResult.
    /// </summary>
    private ResultReceiver ToParcelableReceiver(ResultReceiver source)
    {
        Parcel parcel = Parcel.Obtain();
        source.WriteToParcel(parcel, ParcelableWriteFlags.None);
        // The read must start where the write began.
        parcel.SetDataPosition(0);
        ResultReceiver copy = (ResultReceiver)ResultReceiver.Creator.CreateFromParcel(parcel);
        parcel.Recycle();
        return copy;
    }

    protected override async Task ExecuteAsync()
    {
        await RefreshAsync(null);
    }

    /// <summary>
    /// This mirrors the unregister command, so a receiver left registered is released on stop.
    /// </summary>
    protected override Task StopAsync()
    {
        if (Receiver != null)
        {
            AppHost.AppContext.UnregisterReceiver(Receiver);
            LocalBroadcastManager.GetInstance(AppHost.AppContext).UnregisterReceiver(Receiver);
            Receiver = null;
        }
        return Task.CompletedTask;
    }
}
