/*
 * Wraps one HomeDevice for display in a dashboard list. Its bindable properties (name, images,
 * contributors, ownership, sharing and health countdown) are computed from the wrapped device on
 * every read. Setting Device raises one notification for all properties, so every binding rereads.
 * PrepareForShare fills BoundProcesses with the apps from the cached home app list that link to
 * this device. GetMyBoundApps then filters that collection to apps the current user owns, so it
 * only sees current links after PrepareForShare has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Talratix.Cloud;
using Talratix.Model;



namespace Talratix.ViewModel
{
    internal class DashboardDeviceViewModel: IconProviderViewModel, IListItem, IDeleteDeviceInterface
    {
        private HomeDevice device;

        private DataBroker.OnErrorHandler ErrorHandler;

        /// <summary>
        /// A notification for all properties is needed because nearly every other property is
        /// derived from Device.
        /// </summary>
        public HomeDevice Device { get => device; set { device = value; OnAllPropertiesChanged(); } }

        public override string IconUrl => Device?.IconUri;

        public string CoverImage => Device.CoverImage;

        public string Name => Device.Name;

        /// <summary>
        /// Gives the first contributor's display name, or null when the device has no contributors.
        /// </summary>
        public string Author
        {
            get
            {
                if (Device.Contributors.Count > 0)
                    return Device.Contributors[0].DisplayName;

                return null;
            }
        }

        /// <summary>
        /// Counts contributors beyond the first, e.g. three contributors give "(+2)"; one or none
        /// give null.
        /// </summary>
        public string AdditionalContributors
        {
            get
            {
                if (Device.Contributors.Count > 1)
                    return string.Format("(+{0})", Device.Contributors.Count - 1);

                return null;
            }
        }

        public string ShortDescription => Device.ShortDescription;

      

        public bool IsSimulated => false;

        /// <summary>
        /// True only for a device in "development" release status that the current user owns.
        /// </summary>
        public bool IsDevelopment => Device?.ReleaseStatus == "development" && IsOwner;

        public bool IsOwner => Device?.Owner.Username == AppContext.CurrentUserUsername;

        public bool SharedWithMe => !IsOwner;

        public bool SharedByMe => Device.SharedByMe;

        public string OwnerIcon => Device.Owner.IconURI;

        /// <summary>
        /// Takes the first five characters of the owner's full name, or the whole name if it is
        /// shorter, e.g. "Alexander" gives "Alexa" and "Kim" stays "Kim".
        /// </summary>
        public string OwnerFullNameSharedTag => Device?.Owner.FullName.Substring(0, Math.Min(Device.Owner.FullName.Length, 5));

        public bool IsShared => Device.SharedByMe || Device.IsShared;

        public bool InUseByMany => Device.NumInUse > 1;

        public DeviceHealth Health => Device.Health;

        public long AvailableStartTime => Device.HealthCountdownStart;

        public long AvailableEndTime => Device.HealthCountdownEnd;

        public string DeviceName => Device.Name;

        public string OwnerUsername => Device.Owner.Username;

        public DashboardDeviceViewModel(HomeDevice dev, DataBroker.OnErrorHandler errorHandler )
        {
            Device = dev;
            ErrorHandler = errorHandler;
        }

        /// <summary>
        /// Filled only by PrepareForShare and empty until then.
        /// </summary>
        public ObservableCollection<DashboardAppViewModel> BoundProcesses { get; } = new ObservableCollection<DashboardAppViewModel>();

        public void PrepareForShare()
        {
            // The collection is cleared and rebuilt, so repeated calls don't pile up entries. An
            // app is added once even if several of its links match, because Any stops at the first
            // match.
            var allApps = CloudCache.GetHomeAppList();
            BoundProcesses.Clear();
            foreach (var app in allApps)
            {
                if (app.DeviceLinks.Where((d) => HomeDevice.CompareForLink(d.LinkedDeviceName, DeviceName, d.LinkedDeviceOwnerName, OwnerUsername)).Any())
                {
                    BoundProcesses.Add(new DashboardAppViewModel(app, ErrorHandler));
                }
            }
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching BoundProcesses.
        /// </summary>
        public List<DashboardAppViewModel> GetMyBoundApps()
        {
            var results = new List<DashboardAppViewModel>();

            foreach (var app in BoundProcesses)
            {
                if(app.IsOwner)
                {
                    results.Add(app);
                }
            }

            return results;
        }

        /// <summary>
        /// Each device view model keeps its own guard for sharing and a separate one for deletion.
        /// </summary>
        public ReentrancyGuard ShareGuard = new ReentrancyGuard();

        public ReentrancyGuard DeleteGuard = new ReentrancyGuard();
    }
}
