/*
 * Lets the user pick one soft device from a list before moving on to the next discovery step. The
 * state string from the arguments builds a DdiSoftDeviceViewModel; the view is built at once if
 * that view model is initialized, or after the loading that OnResume starts. The chosen soft
 * device is stored in the view model and marked by a blue row background, and the marked row is
 * kept in a field so its highlight can be cleared later. The Next menu item asks the view model
 * for the next step and launches the version or link screen with the current state.
 */
using System;
namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    using System.Threading.Tasks;
    using Android.Graphics;
    using Android.OS;
    using Android.Support.Design.Widget;
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;
    using Common.Abstract;
    using GalaSoft.MvvmLight.Helpers;
    using Utils;
    using ViewModel;

    internal partial class DeviceDiscoverySoftDeviceFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoverySoftDeviceFragment";

        /// <summary>
        /// Argument key that NewInstance writes and OnCreate reads; both must use the same value.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiSoftDeviceViewModel _viewModel;

        // UI fields
        private View _selectedView;

        /// <summary>
        /// Stores the state string in the arguments, which Android keeps when it recreates the
        /// fragment, so OnCreate can rebuild the view model.
        /// </summary>
        public static DeviceDiscoverySoftDeviceFragment NewInstance(DdiState state)
        {
            var fragment = new DeviceDiscoverySoftDeviceFragment();
            var bundle = new Bundle();
            bundle.PutString(DdiStateKey, state.ToString());
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Fragment custom state
            var ddiState = Arguments.GetString(DdiStateKey);

            // create viewmodel
            _viewModel = new DdiSoftDeviceViewModel(ddiState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = this.WrapView(inflater, container, Resource.Layout.device_discovery_soft_device_fragment);

            // create view with initialized data
            if (IsViewModelInitialized(_viewModel))
            {
                // CreateView runs here only when data is already loaded; otherwise
                // BeginLoadingAsync builds it after loading.
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The title is set on every resume, including returns from later screens.
            ActionBarTitle = I18N.String(I18N.DdiSoftDeviceTitle);

            // initialize data if it has not been done already
            if (!IsViewModelInitialized(_viewModel))
            {
                // Not awaited, so OnResume returns at once and the result is handled inside
                // BeginLoadingAsync.
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            // Adds the shared discovery menu; its next action is handled in OnOptionsItemSelected.
            inflater.Inflate(Resource.Menu.ddi_fragment_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the next action is consumed here; every other item goes to the base class.
            if (item.ItemId == Resource.Id.ddi_next_action)
            {
                NextClicked();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Asynchronously start loading function of viewModel. If there are errors, they are handled. If valid, then
        /// the View is created.
        /// </summary>
        /// <returns>Directly awaiting this Task will force the function onto a BG thread, meaning that all UI elements
        /// must be created on the UI thread afterwards! You have been warned..</returns>
        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);
            // View is checked because the view may have been destroyed during the await.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Rows are matched to the selection by name, so SelectedSoftDevice must be set before
        /// binding, and two soft devices with the same name would both be highlighted.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, DdiSoftDevice softDevice, int position)
        {
            var titleText = holder.FindCachedViewById<TextView>(Resource.Id.device_discovery_soft_device_list_content_tv);
            titleText.Text = softDevice.Name;

            if (softDevice.Name == _viewModel.SelectedSoftDevice.Name)
            {
                // Remembered so a later tap can clear this highlight; if several rows match, the
                // one bound last is kept.
                _selectedView = holder.ItemView;
                holder.ItemView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.talratix_blue));
            }
            else
            {
                // Cleared explicitly because a recycled row may still carry the highlight of the
                // item it showed before.
                holder.ItemView.SetBackgroundColor(Color.Transparent);
            }

            var iconIv = holder.FindCachedViewById<ImageView>(Resource.Id.device_discovery_list_item_image_iv);
            // With no image address, the bundled icon is set instead, so the row does not keep an
            // icon from an earlier item.
            if (!string.IsNullOrEmpty(softDevice.CoverImageURI))
            {
                new BindingHelpers.ImageBindingAdapter(Context).ApplyIconUrl(iconIv, softDevice.CoverImageURI);
            }
            else
            {
                iconIv.SetImageResource(Resource.Drawable.ic_local_libraryA_24dp);
            }
        }

        /// <summary>
        /// The view model is updated first; then the recorded row, if any, loses its highlight and
        /// the tapped row turns blue and becomes the recorded one.
        /// </summary>
        private void SoftDeviceClicked(View newView, DdiSoftDevice softDevice)
        {
            _viewModel.SelectedSoftDevice = softDevice;
            _selectedView?.SetBackgroundColor(Color.Transparent);

            newView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.talratix_blue));
            _selectedView = newView;
        }

        /// <summary>
        /// Opens the make screen with the current state, whatever soft device is selected.
        /// </summary>
        private void MakeClicked(object sender, EventArgs e)
        {
            var fragment = DeviceDiscoveryMakeFragment.NewInstance(_viewModel.State);
            FragmentController.LaunchFragment(fragment, DeviceDiscoveryMakeFragment.TAG);
        }

        private void NextClicked()
        {
            // Only version selection and adding are accepted as next steps here; any other result
            // shows the generic error instead of navigating.
            var nextStep = _viewModel.GetNextStep();
            switch (nextStep)
            {
                case DdiStep.VersionSelect:
                    var versionFragment = DeviceDiscoveryVersionFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(versionFragment, DeviceDiscoveryVersionFragment.TAG);
                    break;
                case DdiStep.Add:
                    var addFragment = DeviceDiscoveryLinkFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(addFragment, DeviceDiscoveryLinkFragment.TAG);
                    break;
                default:
                    BuildSnackbar(I18N.String(I18N.ErrorDefault)).Show();
                    break;
            }
        }
    }
}
