using System.Collections.Generic;

namespace Talratix.ViewModel
{
    /// <summary>
    /// A device view model that the remove-device flow can delete; the user is warned first about
    /// own apps that link the device.
    /// </summary>
    interface IDeleteDeviceInterface
    {
        string DeviceName { get; }
        string OwnerUsername { get; }

        void PrepareForShare();
        List<DashboardAppViewModel> GetMyBoundApps();
    }
}
