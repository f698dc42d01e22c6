namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;
    using GalaSoft.MvvmLight.Helpers;
    using ViewModel;

    internal partial class DeviceDiscoveryScanFragment
    {
        /// <summary>
        /// Shows the discovered devices and, when the state asks for it, the debug log with its
        /// switch; an interrupted scan moves on to its own screen.
        /// </summary>
        private void CreateView(View view)
        {
            _debugRl = view.FindViewById<RelativeLayout>(Resource.Id.debug_rl);
            _debugSwitch = view.FindViewById<Switch>(Resource.Id.debug_switch);
            _debugClearButton = view.FindViewById<ImageButton>(Resource.Id.debug_clear_button);
            _debugShareButton = view.FindViewById<ImageButton>(Resource.Id.debug_share_button);
            _deviceListView = view.FindViewById<RecyclerView>(Resource.Id.device_list);
            _debugEventsView = view.FindViewById<RecyclerView>(Resource.Id.debug_events);
            _progressLl = view.FindViewById<LinearLayout>(Resource.Id.progress_ll);

            _deviceListView.SetLayoutManager(new LinearLayoutManager(Context));
            _deviceListView.SetAdapter(new ObservableRecyclerAdapter<DdiDevice, CachingViewHolder>(_viewModel.DiscoveredDevices, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => CreateHolder(parent, Resource.Layout.device_discovery_scan_item)));

            _debugEventsView.SetLayoutManager(new LinearLayoutManager(Context));
            _debugEventsView.SetAdapter(new ObservableRecyclerAdapter<LogEventHolder, CachingViewHolder>(_viewModel.DebugEventList, BindDebugEventsViewHolder)
                .SetViewHolderFactory((parent, viewType) => CreateHolder(parent, Resource.Layout.device_discovery_debug_event_item)));

            // Set once from ShowDebugLog at creation, not bound.
            _debugRl.SetVisibilityToBool(_viewModel.ShowDebugLog);
            _debugSwitch.CheckedChange -= DebugToggled;
            _debugSwitch.CheckedChange += DebugToggled;
            _debugClearButton.Click -= DebugClearClicked;
            _debugClearButton.Click += DebugClearClicked;
            _debugShareButton.Click -= DebugShareClicked;
            _debugShareButton.Click += DebugShareClicked;
            // Runs the handler once by hand so the switch's starting state is applied without a
            // user toggle. DebugToggled must therefore accept null args.
            DebugToggled(_debugSwitch, null);

            var searchButton = view.FindViewById<Button>(Resource.Id.search_softdevices_btn);
            searchButton.Click -= SearchClicked;
            searchButton.Click += SearchClicked;

            var studioButton = view.FindViewById<Button>(Resource.Id.action_studio);
            // Visibility is fixed at creation from ShowSelectFromStudio, not bound.
            studioButton.SetVisibilityToBool(_viewModel.ShowSelectFromStudio);
            studioButton.Click -= StudioClicked;
            studioButton.Click += StudioClicked;

            // Plain assignment replaces any earlier callback, so only the latest view's handler is
            // called.
            _viewModel.ScanInterrupted = ScanInterrupted;
        }

        /// <summary>
        /// Both lists share this. attachToRoot is false because the RecyclerView attaches each row
        /// itself.
        /// </summary>
        private CachingViewHolder CreateHolder(ViewGroup parent, int layoutId)
        {
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(layoutId, parent, false));
        }
    }
}
