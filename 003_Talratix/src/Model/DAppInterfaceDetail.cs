/*
 * Parses an app interface entry by building an AppInterfaceDefOld from the JSON and copying its
 * name and display name into read-only fields for quick access.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class DAppInterfaceDetail
    {
        public readonly string Name;
        public readonly string DisplayName;
        public readonly AppInterfaceDefOld AppInterfaceDefOld;

        public DAppInterfaceDetail(JObject json)
        {
            this.AppInterfaceDefOld = new AppInterfaceDefOld(json, false);
            Name = this.AppInterfaceDefOld.Name;
            DisplayName = this.AppInterfaceDefOld.DisplayName;
        }
    }
}
