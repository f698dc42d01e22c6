/*
 * Lists the soft devices of a studio and lets the user choose one before discovery starts again.
 * The state string from the arguments builds a DdiStudioViewModel, and OnCreateView binds its
 * SoftDevices collection straight to the list, with no separate loading step. A tap records the
 * choice in the view model and moves the blue highlight. The Next menu item replaces the existing
 * start fragment with a new one, given the chosen soft device or, when the list is empty, only the
 * scan source.
 */
namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    using System;
    using Android.App;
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

    internal class DeviceDiscoveryStudioFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoveryStudioFragment";

        private const string DdiStateKey = "DdiState";

        /// <summary>
        /// Built in OnCreate, which runs before OnCreateView reads its SoftDevices collection.
        /// </summary>
        private DdiStudioViewModel _viewModel;

        // UI fields
        private View _selectedView;

        /// <summary>
        /// Stores the state string in the arguments, which Android keeps when it recreates the
        /// fragment.
        /// </summary>
        public static DeviceDiscoveryStudioFragment NewInstance(DdiState state)
        {
            var fragment = new DeviceDiscoveryStudioFragment();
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
            _viewModel = new DdiStudioViewModel(ddiState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The studio's soft devices are listed at once; a tap selects one for the next step.
            var view = inflater.Inflate(Resource.Layout.device_discovery_studio_fragment, container, false);
            var softDeviceList = view.FindViewById<RecyclerView>(Resource.Id.soft_device_list);
            softDeviceList.SetLayoutManager(new LinearLayoutManager(Context));
            // Rows come from the view model's SoftDevices collection, and each is inflated from
            // the soft device item layout.
            var adapter = new ObservableRecyclerAdapter<DdiStudioSoftDevice, CachingViewHolder>(_viewModel.SoftDevices, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.device_discovery_softdevice_item, parent, false)));
            // Only the new position and view are used; the previous selection is cleared through
            // _selectedView instead.
            adapter.ItemClick += (oldPosition, oldView, newPosition, newView) => SoftDeviceClicked(newView, adapter.GetItem(newPosition));
            softDeviceList.SetAdapter(adapter);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The title is set on every resume, including returns from later screens.
            ActionBarTitle = I18N.String(I18N.DdiFromStudioTitle);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.ddi_fragment_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Only the next action is consumed; every other item goes to the base class.
            if (item.ItemId == Resource.Id.ddi_next_action)
            {
                NextClicked();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void NextClicked()
        {
            // A non-empty list passes the selected soft device's name and release status with the
            // studio source, so the start fragment builds a named state; an empty list passes only
            // the state's own source. SelectedSoftDevice must therefore be set whenever the list
            // has items.
            var nextFragment = _viewModel.SoftDevices.Count > 0
                               ? DeviceDiscoveryStartFragment.NewInstance(_viewModel.SelectedSoftDevice.Name,
                                                                          _viewModel.SelectedSoftDevice.ReleaseStatus,
                                                                          DdiScanSource.Studio)
                               : DeviceDiscoveryStartFragment.NewInstance(_viewModel.State.Source);
            // Pops back to and including the entry tagged as the start fragment, so the new start
            // fragment replaces the old one and its screens instead of stacking above them.
            FragmentController.PopBackStackHierarchical(DeviceDiscoveryStartFragment.TAG, PopBackStackFlags.Inclusive);
            FragmentController.LaunchFragment(nextFragment, DeviceDiscoveryStartFragment.TAG);
        }

        /// <summary>
        /// The view model is updated first; then the recorded row, if any, loses its highlight and
        /// the tapped row turns blue and becomes the recorded one.
        /// </summary>
        private void SoftDeviceClicked(View newView, DdiStudioSoftDevice softDevice)
        {
            _viewModel.SelectedSoftDevice = softDevice;
            _selectedView?.SetBackgroundColor(Color.Transparent);

            newView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.talratix_blue));
            _selectedView = newView;
        }

        /// <summary>
        /// Rows are matched to the selection by name, so SelectedSoftDevice must be set before
        /// binding. The background is set in both branches so recycled rows lose stale highlights,
        /// and a missing icon address falls back to the bundled icon.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, DdiStudioSoftDevice softDevice, int position)
        {
            var titleText = holder.FindCachedViewById<TextView>(Resource.Id.device_discovery_soft_device_list_content_tv);
            titleText.Text = softDevice.Name;

            if (softDevice.Name == _viewModel.SelectedSoftDevice.Name)
            {
                _selectedView = holder.ItemView;
                holder.ItemView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.talratix_blue));
            }
            else
            {
                holder.ItemView.SetBackgroundColor(Color.Transparent);
            }

            var iconIv = holder.FindCachedViewById<ImageView>(Resource.Id.device_discovery_list_item_image_iv);
            if (!string.IsNullOrEmpty(softDevice.IconUrl))
            {
                new BindingHelpers.ImageBindingAdapter(Context).ApplyIconUrl(iconIv, softDevice.IconUrl);
            }
            else
            {
                iconIv.SetImageResource(Resource.Drawable.ic_local_libraryA_24dp);
            }
        }
    }
}
