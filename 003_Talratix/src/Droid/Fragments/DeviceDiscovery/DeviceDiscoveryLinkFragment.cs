/*
 * Runs the naming step for adding a discovered device. OnCreate builds a DdiAddDeviceViewModel
 * from the state string in the arguments. Loading is async and starts from OnResume. The name
 * field is bound either right away in OnCreateView, if the model is already initialized, or after
 * loading finishes, if a view still exists. The done menu item runs AddDeviceAsync behind a
 * full-screen progress dialog. On Added, the discovery back stack is popped and the success screen
 * opens; every other result shows the model's error summary in a snackbar.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using static Talratix.DdiAddDeviceViewModel;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    class DeviceDiscoveryLinkFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoveryLinkFragment";
        /// <summary>
        /// Argument key shared by NewInstance and OnCreate for the serialized state.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiAddDeviceViewModel _viewModel;

        public static DeviceDiscoveryLinkFragment NewInstance(DdiState state)
        {
            var frag = new DeviceDiscoveryLinkFragment();
            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var stateString = Arguments.GetString(DdiStateKey);
            // The view model is given the raw state string and parses it itself.
            _viewModel = new DdiAddDeviceViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDiscoveryLink);

            // When the view is recreated after loading has already succeeded, bindings are set up
            // at once, because OnResume will not load again.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdiAddDeviceTitle);
            // Each resume starts a load while IsViewModelInitialized reports false, so a load that
            // did not initialize the model is attempted again on the next resume.
            if (!IsViewModelInitialized(_viewModel))
            {
                // OnResume does not wait for the load; its result is handled inside
                // BeginLoadingAsync.
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // View is null if the fragment's view was destroyed during the await. In that case
                // binding happens in OnCreateView when the view is created again.
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Adds the done action that OnOptionsItemSelected handles.
            inflater.Inflate(Resource.Menu.menu_done, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_done)
            {
                // The dialog is tied to the fragment's CancellationToken. LinkClicked receives the
                // dialog's own token, so cancelling the dialog cancels the add call.
                var dialog = new FullscreenProgressDialog(Context, CancellationToken,
                    null, I18N.String(I18N.DdiLinkingDeviceProgressText));
                dialog.Show(LinkClicked(dialog.CancellationToken), 500).FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task LinkClicked(CancellationToken cancellationToken)
        {
            // An invalid name ends the task without calling AddDeviceAsync or showing a snackbar.
            if (!_viewModel.Name.IsValid)
            {
                return;
            }

            // Only AddResult.Added counts as success, and every other result ends in the snackbar
            // branch.
            switch (await _viewModel.AddDeviceAsync(cancellationToken))
            {
                case AddResult.Added:
                    // Inclusive pops everything up to and including the entry tagged
                    // "DeviceDiscoveryStartFragment", so the success screen replaces the whole
                    // discovery flow on the back stack.
                    FragmentController.PopBackStackHierarchical("DeviceDiscoveryStartFragment",
                        PopBackStackFlags.Inclusive);
                    var successFragment = DeviceDiscoveryLinkSuccessFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(successFragment, "DeviceDiscoveryLinkSuccessFragment");
                    break;
                default:
                    BuildSnackbar(_viewModel.ErrorSummary).Show();
                    break;
            }
        }

        private void CreateView(View view)
        {
            // Binds the name edit text to the view model's Name field. The bindings are kept in
            // the Bindings collection from the base class.
            view.FindViewById<ValidatedEditText>(Resource.Id.ddi_name)
                .SetUpBindings(_viewModel.Name, Bindings);
        }
    }
}
