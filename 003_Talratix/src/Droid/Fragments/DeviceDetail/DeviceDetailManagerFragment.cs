/*
 * Hosts one device's detail screens in a child fragment container and moves between them. OnCreate
 * builds the root view model from the device id and owner name in the arguments. OnResume loads
 * that model once, and the first detail child is added only after a successful load with a
 * supported API version. The Show* methods swap children on the child back stack, and when that
 * stack empties the host pops itself from the parent controller. The view model is handed a
 * locked-devices dialog callback and a pop callback, and it raises access-removed events that end
 * in a dialog which returns to the section root.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using Talratix.Droid.Views;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal class DeviceDetailManagerFragment : BaseHomeChildFragment, IDeviceDetailManager
    {
        public const string TAG = "DeviceDetailManagerFragment";
        /// <summary>
        /// Bundle keys written by NewInstance and read back in OnCreate; both sides must use the
        /// same constant.
        /// </summary>
        private const string DEVICE_ID_KEY = "id";
        private const string OWNER_NAME_KEY = "ownerName";

        private DeviceDetailRootViewModel _viewModel;
        private AlertDialog _lockedDialog;
        private string _deviceId;
        private string _ownerName;

        /// <summary>
        /// Arguments go through a Bundle rather than the constructor, so the values still reach
        /// OnCreate when the system recreates the fragment from its arguments.
        /// </summary>
        public static DeviceDetailManagerFragment NewInstance(string deviceId, string ownerName)
        {
            var args = new Bundle();
            args.PutString(DEVICE_ID_KEY, deviceId);
            args.PutString(OWNER_NAME_KEY, ownerName);
            return new DeviceDetailManagerFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _deviceId = Arguments.GetString(DEVICE_ID_KEY);
            _ownerName = Arguments.GetString(OWNER_NAME_KEY);
            // The view model is created once per fragment instance. It gets the locked-dialog
            // callback, a callback that pops this host, and the fragment's cancellation token.
            _viewModel = new DeviceDetailRootViewModel(_deviceId, _ownerName, ShowLockedDevicesDialog, () => FragmentController.PopBackStack(), CancellationToken);
            // The first child is itself put on the child back stack by CreateView. Popping it
            // leaves the count at 0, and that pops this host too, so the user never sees an empty
            // container.
            ChildFragmentManager.BackStackChanged += (sender, args) =>
            {
                if (ChildFragmentManager.BackStackEntryCount == 0)
                {
                    FragmentController.PopBackStack();
                }
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDetailManagerLayout);
            // On a view recreated after the model has loaded, the child is attached here at once.
            // On the first pass it is attached later by BeginLoadingAsync.
            if (_viewModel.Initialized)
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Removing the handler before adding it keeps one subscription, however many times
            // OnResume runs. OnPause removes it again, so no dialog is raised while the fragment
            // is paused.
            _viewModel.OnAccessRemoved -= OnAccessRemoved;
            _viewModel.OnAccessRemoved += OnAccessRemoved;
            
            // Loading starts only on the first resume. Later resumes of a loaded model only show
            // the update prompt again when the device API is unsupported.
            if (!_viewModel.Initialized)
            {
                BeginLoadingAsync().FireAndForget();
            }
            else if (!_viewModel.IsSupportedApiVersion)
            {
                // The error action sends the user to the app update and then leaves this screen.
                // BeginLoadingAsync shows the same error right after the first load.
                SetError(I18N.Format(I18N.DdApiMismatchContentMobile, _viewModel.Name), (s, e) =>
                {
                    UiUtil.DownloadAppUpdate(Context);
                    FragmentController.PopBackStack();
                }, Resource.String.UtilUpdateApp);
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewModel.OnAccessRemoved -= OnAccessRemoved;
            // The locked dialog is dismissed when pausing so that it does not outlive the
            // fragment's window. _lockedDialog stays null when the dialog failed to initialise.
            if (_lockedDialog != null && _lockedDialog.IsShowing)
            {
                _lockedDialog.Dismiss();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // View may be null if the view was destroyed while loading. CreateView ignores a null
            // view, and OnCreateView attaches the child later.
            if (await InitializeFragmentViewModelAsync(_viewModel) && _viewModel.IsSupportedApiVersion)
            {
                CreateView(View);
            }

            // Initialized is checked separately from the result of the call above, so the update
            // error appears only when a model did load, with a version too old.
            if (_viewModel.Initialized && !_viewModel.IsSupportedApiVersion)
            {
                SetError(I18N.Format(I18N.DdApiMismatchContentMobile, _viewModel.Name), (s, e) =>
                {
                    UiUtil.DownloadAppUpdate(Context);
                    FragmentController.PopBackStack();
                }, Resource.String.UtilUpdateApp);
            }
        }

        private void CreateView(View view)
        {
            // The empty-container check stops a second DeviceDetailFragment from being stacked
            // when both OnCreateView and BeginLoadingAsync reach this point.
            if (view != null && ChildFragmentManager.Fragments.Count == 0)
            {
                var fragmentTransaction = ChildFragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.deviceDetailManagerFragContainer, DeviceDetailFragment.NewInstance(_deviceId, _ownerName));
                fragmentTransaction.AddToBackStack(DeviceDetailFragment.TAG);
                fragmentTransaction.Commit();
            }
        }

        /// <summary>
        /// Each Show* method replaces the current child and pushes the change, so Back returns to
        /// the previous child. Popping the last child closes the host through the handler in
        /// OnCreate.
        /// </summary>
        public void ShowSettings()
        {
            var fragmentTransaction = ChildFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.deviceDetailManagerFragContainer, DeviceDetailSettingsFragment.NewInstance(_deviceId, _ownerName));
            fragmentTransaction.AddToBackStack(DeviceDetailSettingsFragment.TAG);
            fragmentTransaction.Commit();
        }
        
        public void ShowSettingsAddShareFragment()
        {
            var fragmentTransaction = ChildFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.deviceDetailManagerFragContainer, DeviceDetailSettingsAddShareFragment.NewInstance(_deviceId, _ownerName));
            fragmentTransaction.AddToBackStack(DeviceDetailSettingsAddShareFragment.TAG);
            fragmentTransaction.Commit();
        }
        
        public void ShowSettingsNotificationFragment()
        {
            var fragmentTransaction = ChildFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.deviceDetailManagerFragContainer, DeviceDetailSettingsNotificationFragment.NewInstance(_viewModel.Name, _ownerName));
            fragmentTransaction.AddToBackStack("DeviceDetailSettingsNotification");
            fragmentTransaction.Commit();
        }
        
        public void ShowSettingsVersionFragment()
        {
            var fragmentTransaction = ChildFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.deviceDetailManagerFragContainer, DeviceDetailSettingsVersionFragment.NewInstance(_deviceId, _ownerName));
            fragmentTransaction.AddToBackStack(DeviceDetailSettingsVersionFragment.TAG);
            fragmentTransaction.Commit();
        }

        public void ShowConfiguration()
        {
            var fragmentTransaction = ChildFragmentManager.BeginTransaction();
            fragmentTransaction.Replace(Resource.Id.deviceDetailManagerFragContainer, DeviceDetailSettingsConfigurationFragment.NewInstance(_deviceId, _ownerName));
            fragmentTransaction.AddToBackStack(DeviceDetailSettingsConfigurationFragment.TAG);
            fragmentTransaction.Commit();
        }

        private void OnAccessRemoved(object sender, AccessRemovedEventArgs e)
        {
            // The OK button has an empty handler, because the pop happens in the dismiss listener,
            // which fires however the dialog is closed.
            new AlertDialog.Builder(Context)
                .SetTitle(e.Title)
                .SetMessage(e.Message)
                .SetPositiveButton(Resource.String.UtilOk, (o, args) => { })
                .SetOnDismissListener(new AccessLostOnDismissListener(this))
                .Show();
        }

        /// <summary>
        /// async void because it is passed to the view model as a plain callback. The stored dialog
        /// is what OnPause dismisses.
        /// </summary>
        private async void ShowLockedDevicesDialog(DevicesLockedViewModel lockedVm)
        {
            _lockedDialog = await ShowLockedDevicesDialog(lockedVm, Context, this, _viewModel, CancellationToken);
        }

        /// <summary>
        /// Shared static so that other BaseHomeChildFragment hosts can show the same dialog. It
        /// returns null when the locked model fails to initialise, and otherwise returns the shown
        /// dialog.
        /// </summary>
        public static async Task<AlertDialog> ShowLockedDevicesDialog(DevicesLockedViewModel lockedVm, Context context, BaseHomeChildFragment fragment, ConnectedViewModel pageViewModel, System.Threading.CancellationToken ctoken)
        {
            var progressDialog = new FullscreenProgressDialog<bool>(context, ctoken);
            // The locked model is initialised behind a full-screen progress dialog that uses that
            // dialog's own cancellation token. A false result shows a generic snackbar and builds
            // no dialog.
            var initSuccess = await progressDialog.Show(lockedVm.InitAsync(progressDialog.CancellationToken));
            if (!initSuccess)
            {
                fragment.BuildSnackbar(I18N.String(I18N.UtilGenericErrorSummary)).Show();
                return null;
            }

            var builder = new AlertDialog.Builder(context);
            var view = new DeviceLockedDialogView(context, lockedVm);

            // A button is added only when its label is set. A set label with a null action still
            // shows a button, which then only closes the dialog.
            if (lockedVm.PrimaryActionLabel != null)
            {
                builder.SetPositiveButton(lockedVm.PrimaryActionLabel, async (obj, e) =>
                {
                    if (lockedVm.PrimaryAction != null)
                    {
                        var fullScreenProgress = new FullscreenProgressDialog<AsyncResult>(context, ctoken);
                        // The progress dialog cannot be cancelled while the action runs. A null
                        // result shows no snackbar, and a result with Success false shows the page
                        // view model's ErrorSummary.
                        fullScreenProgress.SetCancelable(false);
                        var result = await fullScreenProgress.Show(lockedVm.PrimaryAction());
                        if (result != null && !result.Success)
                        {
                            fragment.BuildSnackbar(pageViewModel.ErrorSummary).Show();
                        }
                    }
                });
            }

            if (lockedVm.SecondaryActionLabel != null)
            {
                builder.SetNegativeButton(lockedVm.SecondaryActionLabel, async (obj, e) =>
                {
                    if (lockedVm.SecondaryAction != null)
                    {
                        var fullScreenProgress = new FullscreenProgressDialog<AsyncResult>(context, ctoken);
                        fullScreenProgress.SetCancelable(false);
                        var result = await fullScreenProgress.Show(lockedVm.SecondaryAction());
                        if (result != null && !result.Success)
                        {
                            fragment.BuildSnackbar(pageViewModel.ErrorSummary).Show();
                        }
                    }
                });
            }

            if (lockedVm.TertiaryActionLabel != null)
            {
                // The neutral action is invoked directly, with no progress dialog and no check of
                // its result.
                builder.SetNeutralButton(lockedVm.TertiaryActionLabel, (obj, e) => { lockedVm.TertiaryAction?.Invoke(); });
            }
            builder.SetTitle(lockedVm.Title);
            builder.SetView(view);
            // With cancelable set to false, Back or a tap outside does not close the dialog, so
            // the user has to pick one of the buttons.
            builder.SetCancelable(false);
            return builder.Show();
        }
        
        /// <summary>
        /// Extends Java.Lang.Object so that it can be passed to Android as a Java listener. It
        /// keeps the host fragment in order to reach its controller and section root.
        /// </summary>
        private class AccessLostOnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
        {
            private readonly DeviceDetailManagerFragment _fragment;

            public AccessLostOnDismissListener(DeviceDetailManagerFragment fragment)
            {
                _fragment = fragment;
            }

            public void OnDismiss(IDialogInterface dialog)
            {
                // Pops the parent controller back to the section's root fragment without the
                // Inclusive flag.
                _fragment.FragmentController.PopBackStackHierarchical(_fragment.SectionRootFragmentInstance, Android.App.PopBackStackFlags.None);
            }
        }
    }
}
