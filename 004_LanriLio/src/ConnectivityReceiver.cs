/*
 * Registers itself with the application context on construction for low-battery and
 * power-save-mode broadcasts, logs each one in OnReceive, and reads the current battery status
 * once to log it; Dispose unregisters it, so it should only follow a successful constructor.
 */
using System;
using LanriLio.Droid;

internal class ConnectivityReceiver : Android.Content.BroadcastReceiver, IDisposable
{
    static readonly LanriLio.Util.Logger logger = LanriLio.Util.Logger.GetInstance(BuildConfig.APPLICATION_ID, "ServerLifecycleBroadcastReceiver");

    public ConnectivityReceiver(ServiceHost server)
    {
        var filter = new Android.Content.IntentFilter();

        var deviceIdleAction = Android.Content.Intent.ActionBatteryLow;
        filter.AddAction(deviceIdleAction);

        var powerSaveAction = "android.os.action.POWER_SAVE_MODE_CHANGED";
        filter.AddAction(powerSaveAction);


        AppHost.AppContext.RegisterReceiver(this, filter);


        filter = new Android.Content.IntentFilter(Android.Content.Intent.ActionBatteryChanged);
        // Passing a null receiver registers nothing and just returns the last sticky
        // battery-changed intent; a status of -1 or any value other than Charging is logged as
        // discharging.
        var intent = AppHost.AppContext.RegisterReceiver(null, filter);
        int status = intent.GetIntExtra(Android.OS.BatteryManager.ExtraStatus, -1);

        logger.Info($"ServerLifecycleBroadcastReceiver registered with status = {(status == (int)Android.OS.BatteryStatus.Charging ? "charging" : "discharging")}");
    }

    public override void OnReceive(Android.Content.Context context, Android.Content.Intent intent)
    {
        var action = intent.Action;

        // Any other action is ignored.
        switch (action)
        {
            case Android.Content.Intent.ActionBatteryLow:
                logger.Info("Battery low");
                break;
            case "android.os.action.POWER_SAVE_MODE_CHANGED":
                logger.Info("Power save mode changed");
                break;
                
        }
    }

    public void Dispose()
    {
        AppHost.AppContext.UnregisterReceiver(this);
    }
}
