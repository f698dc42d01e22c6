using Android.App;
using Android.Content;

/// <summary>
/// The Android side of the bridge service as the rest of the code reaches it: the running service
/// (set in LanriLioService.OnCreate) and its application context.
/// </summary>
internal static class AppHost
{
    public static Service RunningService { get; set; }

    public static Context AppContext => RunningService?.ApplicationContext;
}
