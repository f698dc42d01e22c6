/*
 * Shows the configuration variables a device-discovery step needs and, once every entry is valid,
 * applies them and moves on to the discovery screen. The discovery state travels as a string in
 * the fragment arguments and is turned back into a DdiConfigViewModel in OnCreate. The inputs are
 * built either in OnCreateView, when the view model is already initialized, or after the
 * asynchronous loading that OnResume starts. The "next" menu item checks each variable holder for
 * errors before applying the configuration and launching DeviceDiscoveryFragment with the view
 * model's state.
 */
using System.Collections.Immutable;
using System.Linq;
using Android.OS;
using Android.Views;
using static Talratix.Droid.Extensions;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.DeviceDiscovery.Operations;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using static Talratix.I18N;


namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    internal class DeviceDiscoveryConfigFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = nameof(DeviceDiscoveryConfigFragment);

        private const string DdiStateKey = "DdiState";

        private DdiConfigViewModel _viewModel;

        private DeviceConfigVarsView _configView;

        /// <summary>
        /// Stores the state as a string under DdiStateKey in the arguments bundle, so it is still
        /// there when the fragment is recreated; OnCreate reads it back.
        /// </summary>
        public static DeviceDiscoveryConfigFragment NewInstance(DdiState state)
        {
            var fragment = new DeviceDiscoveryConfigFragment();

            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());

            fragment.Arguments = args;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            string stateString = Arguments.GetString(DdiStateKey);
            _viewModel = new DdiConfigViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.device_discovery_config_layout);

            // On a first creation the view model is not loaded yet, so the layout stays empty here
            // and OnResume starts loading; if the view is recreated after loading, the inputs are
            // built at once.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = Format(DdiConfigTitle, _viewModel.Name);

            if (!IsViewModelInitialized(_viewModel))
            {
                // Loading runs without being awaited, so OnResume returns immediately and the
                // inputs appear when BeginLoadingAsync finishes.
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async System.Threading.Tasks.Task BeginLoadingAsync()
        {
            // View is null when the view was destroyed while loading ran; nothing is built then,
            // and the next OnCreateView builds it because the view model is initialized by that
            // point.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        protected void CreateView(View v)
        {
            _configView = v.FindViewById<DeviceConfigVarsView>(Resource.Id.config_container);
            // Builds one input per configuration entry from each entry's ViewModel and passes this
            // fragment to the container view.
            _configView.Initialize(_viewModel.Configurations.Select(c => c.ViewModel), this);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_next, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_next)
            {
                NextClicked();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void NextClicked()
        {
            // Before the inputs exist, the Next item does nothing.
            if (_configView == null)
            {
                return;
            }

            bool allValid = true;

            // Stops at the first holder that reports an error, because one invalid entry is enough
            // to block moving on.
            foreach (VariableHolder holder in _configView.Holders)
            {
                if (holder.HasError())
                {
                    allValid = false;
                    break;
                }
            }

            if (!allValid)
            {
                BuildSnackbar(String(DccPleaseFillInConfig)).Show();
            }
            else
            {
                // State is read only after ApplyConfig runs, so any change ApplyConfig makes to it
                // reaches the next fragment.
                _viewModel.ApplyConfig(_configView.Holders);
                var fragment = DeviceDiscoveryFragment.NewInstance(_viewModel.State);
                FragmentController.LaunchFragment(fragment, DeviceDiscoveryFragment.TAG);
            }
        }
    }
}
