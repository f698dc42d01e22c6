/*
 * Wraps one home app as a selectable item. Name falls back to empty when no app is set, and both
 * flags query the app's sharing state by name and owner on every read.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class SelectAppViewModel : BaseSelectViewModel
    {
        private HomeApp app;

        /// <summary>
        /// An empty property name notifies every property at once.
        /// </summary>
        public HomeApp App { get => app; set { app = value; OnPropertyChanged(string.Empty); } }

        public override string Name => App == null ? string.Empty : App.Name;
        public override string Icon => App.CoverImageUri;

        public bool HasSharedLinkedDevice => AppSharingViewModel.AppHasSharedLinkedDevice(Name, App.Owner.Username);
        public bool MissingRequiredDevices => AppSharingViewModel.AppMissingRequiredDevices(Name, App.Owner.Username);

        public SelectAppViewModel(HomeApp app)
        {
            App = app;
        }
    }
}
