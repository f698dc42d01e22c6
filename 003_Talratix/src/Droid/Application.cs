/*
 * Android application object that implements IPlatformApp for the shared code. OnCreate builds the
 * DroidInitManager, hands it to AppContext, sets up logging and a main-looper Handler, then starts
 * initialization without awaiting it. Dispatch and DispatchAsync post work through that Handler,
 * so neither may be called before OnCreate has run. The rest answers platform queries (device,
 * country, strings, user agent), restarts the app through an alarm, and reacts to cloud errors: an
 * upgrade demand tears down clients and checks the version once, and an invalid session opens
 * SessionInvalidActivity and logs out once.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Java.Lang;
using Javax.Net.Ssl;
using Microsoft.HockeyApp;
using System.Net;
using Android.Telephony;
using System.Linq;
using Android.Text.Format;
using System.Diagnostics;
using Android.Provider;
using Android.Content;
using Android.App;
using System.Threading;
using Serilog;
using Talratix.Droid.Common.Logging;
using Talratix.Droid.Activities;
using Talratix.ViewModel;
using Talratix.Cloud;
using Talratix.SwaggerV2.Client;
using Talratix.Model;
using Talratix.Droid.Common;

namespace Talratix.Droid
{
    [global::Android.App.Application(Theme = "@style/DalvadexTheme", Debuggable = false)]
    class Application : global::Android.App.Application, IPlatformApp
    {
        /// <summary>
        /// Created in OnCreate and shared through AppContext.Initialize; it stays null until then.
        /// </summary>
        public static DroidInitManager InitManager { get; private set; }
        private Handler _handler;
        /// <summary>
        /// Set once the first "UpgradeRequired" error is handled, so later ones in the same process
        /// do not tear down the clients or start another version check.
        /// </summary>
        private bool _updateRequiredShown = false;

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }

        /// <summary>
        /// Chooses how String and Format react to a resource id with no text: throw when true, or
        /// return an "ERROR: Key not found" text when false.
        /// </summary>
        public static bool ExceptionOnInvalidKey = false;

        public override void OnCreate()
        {
            // Removing the handler before adding it keeps it attached only once if OnCreate runs
            // again.
            TaskScheduler.UnobservedTaskException -= UnobservedTaskException;
            TaskScheduler.UnobservedTaskException += UnobservedTaskException;

            if (string.IsNullOrEmpty("HOCKEYAPP_APP_ID_PLACEHOLDER"))
            {
                AppDomain.CurrentDomain.UnhandledException -= UnhandledException;
                AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            }

            base.OnCreate();

            // AppContext is initialized before logging and before the Handler exists, and
            // InitializeAsync starts only after all three are ready.
            InitManager = new DroidInitManager(this);
            AppContext.Initialize(this, InitManager);
            AndroidLogger.InitializeLogging(ApplicationContext);

            _handler = new Handler(MainLooper);

            // Runs in the background with the logout token, so OnCreate returns before
            // initialization ends.
            InitManager.InitializeAsync(InitManager.LogoutToken).FireAndForget();

            Log.Information("Application OnCreate ending");
        }

        /// <summary>
        /// Only faults whose inner exception is a WebException are marked observed; any other
        /// unobserved fault is left as it is.
        /// </summary>
        private void UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs ute)
        {
            if (ute.Exception.InnerException is System.Net.WebException)
                ute.SetObserved();
        }

        /// <summary>
        /// Logs the exception and flushes Serilog so buffered entries are written before the
        /// process ends.
        /// </summary>
        private void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Util.LogEx((System.Exception)e.ExceptionObject);
            Log.CloseAndFlush();
        }

        public void Dispatch(DispatchedFunc func)
        {
            _handler.Post(func.Invoke);
        }

        /// <summary>
        /// The task completes only after func has run on the main looper, so callers on other
        /// threads can await work that must run on the UI thread.
        /// </summary>
        public Task DispatchAsync(DispatchedFunc func)
        {
            var tcs = new TaskCompletionSource<object>();
            _handler.Post(() =>
            {
                func();
                tcs.TrySetResult(null);
            });
            return tcs.Task;
        }

        public void HandleLoginSuccess()
        {
            InitManager.HandleLoginSuccess();
        }

        public string GetPlatform()
        {
            return "Android";
        }

        public string GetPlatformVersion()
        {
            // SdkInt is an enum, so ToString gives the member name where one is defined and the
            // number otherwise.
            return global::Android.OS.Build.VERSION.SdkInt.ToString();
        }

        public string GetDeviceMakeAndModel()
        {
            return global::Android.OS.Build.Manufacturer + " " + global::Android.OS.Build.Model;
        }

        /// <summary>
        /// Tries the SIM first, then the network, then the device locale, and falls back to "US".
        /// Example: an empty SIM value and a network value of "de" return "de", lower case as read,
        /// because validation ignores case.
        /// </summary>
        public string GetCountryCode()
        {
            string countryCode;

            countryCode = GetSimCountry();
            if (IsCountryCodeValid(countryCode))
                return countryCode;

            countryCode = GetNetworkCountry();
            if (IsCountryCodeValid(countryCode))
                return countryCode;

            countryCode = GetLocaleCountry();
            if (IsCountryCodeValid(countryCode))
                return countryCode;

            return "US";
        }

        /// <summary>
        /// A code counts as valid only if it is non-empty and matches, ignoring case, one of the
        /// ISO country codes Java knows.
        /// </summary>
        private bool IsCountryCodeValid(string countryCode)
        {
            return !string.IsNullOrEmpty(countryCode) &&
                Java.Util.Locale.GetISOCountries().Contains(countryCode, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null when the telephony service is missing or throws; the error is logged.
        /// </summary>
        private string GetSimCountry()
        {
            try
            {
                return (Android.App.Application.Context.GetSystemService(TelephonyService) as TelephonyManager)?.SimCountryIso;
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Could not get Sim country code");
            }

            return null;
        }

        private string GetNetworkCountry()
        {
            try
            {
                var tm = Android.App.Application.Context.GetSystemService(Android.Content.Context.TelephonyService) as Android.Telephony.TelephonyManager;
                if (tm != null)
                {
                    return tm.NetworkCountryIso;
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Could not get Network country code");
            }

            return null;
        }

        /// <summary>
        /// From Android N the first entry of the locale list is used; older versions read the
        /// single Locale property.
        /// </summary>
        private string GetLocaleCountry()
        {
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.N)
                return Android.App.Application.Context.Resources.Configuration?.Locales?.Get(0)?.Country;

            return Android.App.Application.Context.Resources.Configuration?.Locale?.Country;
        }

        public string GetUniqueSystemId()
        {
            return Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
        }

        public string GetBridgeName()
        {
            // Joins manufacturer, model and release version with hyphens, e.g. "Maker-Model-10".
            return $"{(global::Android.OS.Build.Manufacturer)}-{(global::Android.OS.Build.Model)}-{(global::Android.OS.Build.VERSION.Release)}";
        }

        public void ExitUserApp()
        {
        }

        public string GetUserAgent()
        {
            return "dalvadex/" + PackageVersion.GetVersion() + " (Android)";
        }

        public IAppTimer CreateTimer()
        {
            return new AppTimer();
        }

        /// <summary>
        /// Stops LanriLioService first, so the relaunched app starts without the running bridge
        /// service.
        /// </summary>
        public async Task RestartBridgeAndUserAppAsync()
        {
            Android.App.Application.Context.StopService(new Intent(Android.App.Application.Context, typeof(LanriLio.Droid.LanriLioService)));
            await RestartUserAppOnlyAsync();
        }

        /// <summary>
        /// Schedules a one-shot launch intent 100 ms ahead on the RTC alarm and then kills its own
        /// process. The alarm brings the app back, and ClearTop, ClearTask and NewTask start it
        /// with a fresh task.
        /// </summary>
        public Task RestartUserAppOnlyAsync()
        {
            var intent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
            var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, intent, PendingIntentFlags.OneShot);
            var alarm = (AlarmManager)Android.App.Application.Context.GetSystemService(AlarmService);
            alarm.Set(AlarmType.Rtc, Java.Lang.JavaSystem.CurrentTimeMillis() + 100, pendingIntent);
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            return Task.CompletedTask;
        }

        /// <summary>
        /// key must be a boxed int resource id. The resource text is used as a format string, e.g.
        /// "{0} items" with 3 gives "3 items".
        /// </summary>
        public string Format(object key, params object[] paramList)
        {
            if (!(key is int))
            {
                throw new ArgumentException("key must be a nonnull integer", "key");
            }

            var val = Resources.GetString((int)key);
            if (string.IsNullOrEmpty(val))
            {
                if (ExceptionOnInvalidKey)
                    throw new ArgumentException(string.Format("No such key: {0}", key));
                else
                    return string.Format("ERROR: Key not found: {0}", key);
            }

            return string.Format(val, paramList);
        }

        public string String(object key)
        {
            if (!(key is int))
            {
                throw new ArgumentException("key must be a nonnull integer", "key");
            }

            var val = Resources.GetString((int)key);
            if (string.IsNullOrEmpty(val))
            {
                if (ExceptionOnInvalidKey)
                    throw new ArgumentException(string.Format("No such key: {0}", key));
                else
                    return string.Format("ERROR: Key not found: {0}", key);
            }

            return val;
        }

        /// <summary>
        /// true means the app may carry on (up to date, or update only available); false means it
        /// may not. For UPDATE_REQUIRED, UpdateRequiredActivity is started with NewTask because it
        /// is launched from the application context, not from an activity.
        /// </summary>
        public Task<bool> HandleUpdateRequiredAsync(VersionUpdateViewModel updateStatus, CancellationToken ctoken)
        {
            switch (updateStatus.Result)
            {
                case VersionResult.UPDATE_REQUIRED:
                    var intent = new Intent(this, typeof(UpdateRequiredActivity));
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.PutExtras(UpdateRequiredActivity.GenerateBundle(updateStatus));
                    StartActivity(intent);
                    return Task.FromResult(false);
                case VersionResult.ERROR:
                    return Task.FromResult(false);
                case VersionResult.UP_TO_DATE:
                case VersionResult.UPDATE_AVAILABLE:
                    return Task.FromResult(true);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Errors in the check are logged and reported as handled. A failed check becomes an ERROR
        /// result, and the bool returned by HandleUpdateRequiredAsync is not used here.
        /// </summary>
        private async Task CheckVersionAndHandleResultAsync(CancellationToken ctoken)
        {
            var dataBroker = new DataBroker();
            var checkVersionResult = await dataBroker.CheckVersionAsync(
                errorArgs =>
                {
                    Util.LogEx(errorArgs.Ex);
                    return true;
                }, ctoken);

            var updateResult = checkVersionResult.Succeeded ? new VersionUpdateViewModel(checkVersionResult.Data) : new VersionUpdateViewModel(VersionResult.ERROR);
            await HandleUpdateRequiredAsync(updateResult, ctoken);
        }

        /// <summary>
        /// Returns true when the error was handled here, false for any other error name.
        /// </summary>
        public bool HandleCloudError(ApiException error)
        {
            switch (Util.GetErrorName(error))
            {
                case "UpgradeRequired":
                    if (!_updateRequiredShown)
                    {
                        InitManager.TearDownClients();
                        _updateRequiredShown = true;
                        CheckVersionAndHandleResultAsync(AppContext.LogoutToken).FireAndForget();
                    }
                    return true;
                case "SessionInvalid":
                    var model = AppContext.LocalDataModel;
                    var session = model.Session;

                    // The Invalid flag makes only the first "SessionInvalid" error open the
                    // activity and start the logout; later ones just return true.
                    if (!session.Invalid)
                    {
                        session.Invalid = true;

                        var intent = new Intent(this, typeof(SessionInvalidActivity));
                        intent.AddFlags(ActivityFlags.NewTask);
                        StartActivity(intent);

                        // Logout is posted to the main looper and not awaited, so this method
                        // returns before the logout finishes.
                        Dispatch(async () =>
                        {
                            await InitManager.LogoutAsync();
                        });
                    }
                    return true;
                default:
                    break;
            }
            return false;
        }

        public void HandleNum(NewUserMessage.Key messageKey, object data = null)
        {
            NumService.Handle(messageKey, data);
        }
    }
}
