using System.Threading.Tasks;
using Android.Provider;
using Newtonsoft.Json.Linq;

/// <summary>
/// Builds the device status reply. It has three sections: fixed system info, an empty extra
/// section, and the device's id setting.
/// </summary>
static class DeviceStatusProvider
{
    public static Task<SortedJsonObject> GetStatusAsync()
    {
        var systemInfo = new JObject();
        systemInfo[ResourceStrings.Lookup(7040)] = ResourceStrings.Lookup(7055);

        var extraInfo = new JObject();

        var deviceInfo = new JObject();
        // The value may be null if the setting is absent, and it is then stored as a JSON null.
        var androidId = Settings.System.GetString(AppHost.AppContext.ContentResolver, ResourceStrings.Lookup(7095));
        deviceInfo[ResourceStrings.Lookup(7074)] = new JValue(androidId);

        var response = new SortedJsonObject
        {
            [ResourceStrings.Lookup(7080)] = systemInfo,
            [ResourceStrings.Lookup(7127)] = extraInfo,
            [ResourceStrings.Lookup(7104)] = deviceInfo
        };

        // The work is synchronous, so the result is wrapped in a completed task to fit async
        // callers.
        return Task.FromResult(response);
    }
}
