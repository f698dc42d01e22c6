/*
 * Lets the user pick one bridge for device discovery, and also lists the bridges that cannot be
 * used plus an optional protocol hint. A DdiSelectBridgeViewModel is rebuilt from the state string
 * in the arguments and loaded asynchronously on resume if it is not initialized yet. CreateView
 * then binds two recycler lists, one for available and one for unavailable bridges, which share
 * one item layout and one bind method. Tapping an available bridge sets or clears the view model's
 * SelectedBridge and recolors the rows. The select-bridge operation is built with the same view
 * model and acts on that selection.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using static Talratix.Droid.Extensions;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.DeviceDiscovery.Operations;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using static Talratix.I18N;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    internal class DeviceDiscoverySelectBridgeFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = nameof(DeviceDiscoverySelectBridgeFragment);

        private const string DdiStateKey = "DdiState";

        private DdiSelectBridgeViewModel _viewModel;

        /// <summary>
        /// Built on first access and cached with the _viewModel current at that moment. If this is
        /// read before OnCreate assigns the view model, the cached operation holds null.
        /// </summary>
        protected override ImmutableList<IOperation> Operations => _operationList ??= ImmutableList.Create<IOperation>(new DeviceDiscoverySelectBridgeOperation(_viewModel, FragmentController));

        public static DeviceDiscoverySelectBridgeFragment NewInstance(DdiState state)
        {
            var fragment = new DeviceDiscoverySelectBridgeFragment();

            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());

            fragment.Arguments = args;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            string stateString = Arguments.GetString(DdiStateKey);
            _viewModel = new DdiSelectBridgeViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.device_discovery_select_bridge_layout);

            // On a first creation the view model is not loaded, so the lists are built later by
            // BeginLoadingAsync; on a recreated view with loaded data they are built here.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = String(DdiSelectBridgeTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // View is null if the view was destroyed during loading; the lists are then built by
            // the next OnCreateView.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Shared by both lists. Title is the bridge's display name, subtitle its platform, and the
        /// third line shows Reason through SetTextOrHide.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, DdiBridge bridge, int position)
        {
            TextView title = holder.FindCachedViewById<TextView>(Resource.Id.bridge_name);
            TextView subtitle = holder.FindCachedViewById<TextView>(Resource.Id.protocol_name);
            TextView additionalInfo = holder.FindCachedViewById<TextView>(Resource.Id.additional_info);

            title.Text = bridge.DisplayName;
            subtitle.Text = bridge.Platform;
            additionalInfo.SetTextOrHide(bridge.Reason);
        }

        private CachingViewHolder OnCreateDdiInfoViewHolder(ViewGroup parent, int viewType)
        {
            // Passing false for attachToRoot lets the RecyclerView attach the row itself; the
            // parent only supplies layout parameters.
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.select_bridge_item, parent, false));
        }

        private void OpenConnectivityButtonOnClick(object sender, System.EventArgs e)
        {
            FragmentController.LaunchFragment(HomeFragment.NewInstance(HomeFragment.HomeTab.Connectivity), false);
        }

        private void CreateView(View v)
        {
            LinearLayout availableBridgesLayout = v.FindViewById<LinearLayout>(Resource.Id.available_bridges_layout);
            LinearLayout unavailableBridgesLayout = v.FindViewById<LinearLayout>(Resource.Id.unavailable_bridges_layout);
            LinearLayout protocolInfoLayout = v.FindViewById<LinearLayout>(Resource.Id.protocol_info_layout);
            TextView protocolInfoText = v.FindViewById<TextView>(Resource.Id.protocol_info_text);

            RecyclerView recyclerView = v.FindViewById<RecyclerView>(Resource.Id.recyclerview);

            var availableAdapter = new ObservableRecyclerAdapter<DdiBridge, CachingViewHolder>(_viewModel.AvailableBridges, BindViewHolder)
                .SetViewHolderFactory(OnCreateDdiInfoViewHolder);
            // The handler receives the previously clicked position and view together with the new
            // ones. Example: tapping row 2 with nothing selected selects and highlights it.
            // Tapping row 2 again finds the same view with a selection set, so the selection is
            // cleared and the row uncolored. A third tap finds SelectedBridge null and selects it
            // again.
            availableAdapter.ItemClick += (oldPos, oldView, newPos, newView) =>
            {
                if (oldView != newView || _viewModel.SelectedBridge == null)
                {
                    _viewModel.SelectedBridge = availableAdapter.GetItem(newPos);

                    // oldView is null on the first tap, so only the new row is colored.
                    oldView?.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.secondary_decorative));
                    newView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.secondary_medium));
                }
                else
                {
                    _viewModel.SelectedBridge = null;
                    newView.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.secondary_decorative));
                }
            };
            recyclerView.SetAdapter(availableAdapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));

            RecyclerView recyclerViewNotPossible = v.FindViewById<RecyclerView>(Resource.Id.recyclerview_not_possible_bridges);
            // No click handler is attached to this list, so unavailable bridges cannot be
            // selected.
            var notPossibleAdapter = new ObservableRecyclerAdapter<DdiBridge, CachingViewHolder>(_viewModel.UnavailableBridges, BindViewHolder)
                .SetViewHolderFactory(OnCreateDdiInfoViewHolder);
            recyclerViewNotPossible.SetAdapter(notPossibleAdapter);
            recyclerViewNotPossible.SetLayoutManager(new LinearLayoutManager(Context));

            // The text is set unconditionally; whether its layout is visible is decided below.
            protocolInfoText.Text = _viewModel.ProtocolInfo;

            var openConnectivityButton = v.FindViewById<Button>(Resource.Id.open_connectivity_button);
            openConnectivityButton.Text = String(Resource.String.DdiSelectBridgeOpenConnectivityButton);
            openConnectivityButton.Click -= OpenConnectivityButtonOnClick;
            openConnectivityButton.Click += OpenConnectivityButtonOnClick;

            // Section visibility is set once from the counts at view creation; this code does not
            // update it when the collections change later.
            availableBridgesLayout.SetVisibilityToBool(_viewModel.AvailableBridges.Count > 0);
            unavailableBridgesLayout.SetVisibilityToBool(_viewModel.UnavailableBridges.Count > 0);
            protocolInfoLayout.SetVisibilityToBool(_viewModel.ShowProtocolInfo);
        }
    }
}
