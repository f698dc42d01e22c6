/*
 * Collects what a server reply lists as supported: soft devices, libraries and app interfaces. A
 * missing key, or one whose value is not an array, leaves the matching list empty rather than
 * null, so callers can iterate without checks.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class DAppSupport
    {
        private const string SoftDevicesKey = "softDevices";
        private const string LibrariesKey = "libraries";
        private const string AppInterfacesKey = "appInterfaces";

        public List<DAppSoftDeviceSummary> SoftDevices { get; }
        public List<DAppLibraryDetail> Libraries { get; }
        public List<DAppInterfaceDetail> AppInterfaces { get; }

        public DAppSupport(JObject json)
        {
            // Soft device summaries are deserialized in one step by Json.NET, while the other two
            // lists are built item by item.
            SoftDevices = json[SoftDevicesKey] is JArray
                ? json[SoftDevicesKey].ToObject<List<DAppSoftDeviceSummary>>()
                : new List<DAppSoftDeviceSummary>();

            Libraries = new List<DAppLibraryDetail>();
            if (json[LibrariesKey] is JArray)
            {
                foreach (var libraryJson in json[LibrariesKey] as JArray)
                {
                    // Entries that are not objects, such as a stray string or null, are skipped,
                    // so the list may be shorter than the array.
                    if (libraryJson is JObject)
                    {
                        Libraries.Add(new DAppLibraryDetail(libraryJson as JObject));
                    }
                }
            }

            AppInterfaces = new List<DAppInterfaceDetail>();
            if (json[AppInterfacesKey] is JArray)
            {
                foreach (var appInterfaceJson in json[AppInterfacesKey] as JArray)
                {
                    if (appInterfaceJson is JObject)
                    {
                        AppInterfaces.Add(new DAppInterfaceDetail(appInterfaceJson as JObject));
                    }
                }
            }
        }
    }
}
