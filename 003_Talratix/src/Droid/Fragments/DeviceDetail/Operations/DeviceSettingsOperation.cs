/*
 * Supplies the device settings button for the action bar. It adds the item through the base class,
 * then binds to the view model's UpdateAvailable so the badge is set again whenever that value
 * changes. A tap asks the IDeviceDetailManager to show settings, and GetUpdateAvailible gives the
 * base class the current flag.
 */
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.Threading;

namespace Talratix.Droid.Fragments.DeviceDetail.Operations
{
    class DeviceSettingsOperation : BaseUpdateBadgeOperation
    {
        private readonly DeviceDetailViewModel _viewModel;
        private readonly IDeviceDetailManager _deviceDetailManager;

        public override int Id => Resource.Id.menu_action_device_settings;
        public override int TitleResource => Resource.String.ActionBar_DeviceSettingsButton;
        public override int IconResource => Resource.Drawable.icon_cog;
        protected override int UpdateDrawableResourceId => Resource.Id.action_bar_icon_badge;
        /// <summary>
        /// Always keeps the cog in the bar rather than in the overflow menu, so its badge stays
        /// visible.
        /// </summary>
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 1;

        public DeviceSettingsOperation(DeviceDetailViewModel viewModel, IDeviceDetailManager deviceDetailManager)
        {
            _viewModel = viewModel;
            _deviceDetailManager = deviceDetailManager;
        }

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            var item = base.AddToMenu(context, menu);
            // The binding is kept in the operation's Bindings, and its action reads the flag
            // afresh through GetUpdateAvailible each time it fires.
            Bindings.Add(this.SetBinding(() => _viewModel.UpdateAvailable).WhenSourceChanges(() =>
            {
                //Show a red circle on top of the gear if an update is available
                SetUpdateAvailible(GetUpdateAvailible());
            }));

            return item;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            _deviceDetailManager.ShowSettings();
        }

        protected override bool GetUpdateAvailible()
        {
            return _viewModel.UpdateAvailable;
        }
    }
}
