/*
 * Adds a settings item to the app detail menu that opens the app's settings screen. It also shows
 * a badge whenever the view model reports that an update is available.
 */
using System.Threading;
using Android.Content;
using Android.Views;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.AppDetail.Operations
{
    internal class AppSettingsOperation : BaseUpdateBadgeOperation, IFragmentControllerOperation
    {
        private readonly AppDetailViewModel _viewModel;

        public override int Id => Resource.Id.menu_appdetail_settings;
        public override int TitleResource => Resource.String.AdiSettings;
        public override int IconResource => Resource.Drawable.ic_settings;
        /// <summary>
        /// The badge view inside the item's layout that the base class toggles.
        /// </summary>
        protected override int UpdateDrawableResourceId => Resource.Id.badge;
        public override ShowAsAction ShowAsAction => ShowAsAction.Always;
        public override int Order => 3;
        
        public IFragmentController FragmentController { get; }

        public AppSettingsOperation(AppDetailViewModel viewModel, IFragmentController fragmentController)
        {
            _viewModel = viewModel;
            FragmentController = fragmentController;
        }

        public override IMenuItem AddToMenu(Context context, IMenu menu)
        {
            IMenuItem menuItem = base.AddToMenu(context, menu);

            // Re-evaluates the badge each time UpdateAvailable changes. The base menu item must
            // already exist, so the binding is added after base.AddToMenu.
            Bindings.Add(this.SetBinding(() => _viewModel.UpdateAvailable)
                .WhenSourceChanges(() =>
                {
                    SetUpdateAvailible(GetUpdateAvailible());
                }
                ));

            return menuItem;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            // Uses the view model's app and owner names to open the settings fragment through the
            // controller.
            var fragment = AppDetailSettingsFragment.NewInstance(_viewModel.AppName, _viewModel.OwnerUsername);
            FragmentController.LaunchFragment(fragment);
        }

        /// <summary>
        /// The badge state comes directly from the view model's UpdateAvailable flag.
        /// </summary>
        protected override bool GetUpdateAvailible()
        {
            return _viewModel.UpdateAvailable;
        }
    }
}
