/*
 * Holds the name and icon URL of one device for display; both are fixed at construction.
 */
#nullable enable

namespace Talratix.ViewModel
{
    internal class StudioAppDeviceViewModel : BaseViewModel
    {
        public string IconUrl { get; }
        public string Name { get; }

        public StudioAppDeviceViewModel(string name, string? iconURI)
        {
            Name = name;
            IconUrl = iconURI!;
        }
    }
}
