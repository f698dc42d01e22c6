/*
 * Runs the step that creates a new soft device and links it. The user edits the device name,
 * manufacturer and model, while the generated soft-device name and its error text are shown
 * through one-way bindings. The view model comes from the state string in the arguments and is
 * loaded from OnResume, with the same deferred binding pattern as the link fragment. The done
 * action checks both names, then runs CreateAsync inside a typed progress dialog. On Added, the
 * discovery back stack is popped and the success screen opens; any other result shows a snackbar.
 */
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Showroom;
using GalaSoft.MvvmLight.Helpers;
using static Talratix.DdiAddDeviceViewModel;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    class DeviceDiscoveryMakeAndLinkFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoveryMakeAndLinkFragment";
        /// <summary>
        /// Argument key shared by NewInstance and OnCreate for the serialized state.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiAddSoftDeviceViewModel _viewModel;

        public static DeviceDiscoveryMakeAndLinkFragment NewInstance(DdiState state)
        {
            var frag = new DeviceDiscoveryMakeAndLinkFragment();
            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var stateString = Arguments.GetString(DdiStateKey);
            // DdiAddSoftDeviceViewModel parses the raw state string itself.
            _viewModel = new DdiAddSoftDeviceViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDiscoveryMakeAndLink);

            // Binds at once only if loading already succeeded; otherwise BeginLoadingAsync binds
            // after the load.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdiAddGenDeviceTitle);
            // Each resume starts a load while the model is not initialized, so a load that did not
            // initialize it is attempted again on the next resume.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // Skips binding if the view was destroyed during the await; OnCreateView binds
                // later when it sees an initialized model.
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_done, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_done)
            {
                // Validation runs before any dialog is created here, so invalid input shows no
                // progress dialog at all.
                LinkClicked().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task LinkClicked()
        {
            // The device name and the generated soft-device name must both be valid; if either
            // fails, nothing is created.
            if (!_viewModel.Name.IsValid || !_viewModel.IsSoftDeviceNameValid)
            {
                return;
            }

            // The generic dialog returns the wrapped task's AddResult, so its result can be
            // switched on directly.
            var dialog = new FullscreenProgressDialog<AddResult>(Context, CancellationToken);
            // CreateAsync receives the dialog's token, so cancelling the dialog cancels creation.
            switch (await dialog.Show(_viewModel.CreateAsync(dialog.CancellationToken), 500))
            {
                case AddResult.Added:
                    // Inclusive pops the "DeviceDiscoveryStartFragment" entry and everything above
                    // it before the success screen is pushed.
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
            var nameText = view.FindViewById<TextView>(Resource.Id.instructions_title);
            var nameError = view.FindViewById<TextView>(Resource.Id.ddi_name_error_text);
            // Shows the view model's soft-device name in the instructions_title text view. Like
            // the next two bindings, it runs from model to view only.
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.SoftDeviceName, nameText, () => nameText.Text));
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.SoftDeviceNameErrorText, nameError, () => nameError.Text));
            // The validity flag drives the error label's Visibility through
            // InverseConvertBoolToViewState.
            Bindings.Add(new Binding<bool, ViewStates>(_viewModel, () => _viewModel.IsSoftDeviceNameValid, nameError, () => nameError.Visibility)
                .ConvertSourceToTarget(BindingHelpers.InverseConvertBoolToViewState));

            // The name, manufacturer and model edit texts are each bound to their own validated
            // field on the view model, with the bindings held in the base class's Bindings.
            view.FindViewById<ValidatedEditText>(Resource.Id.ddi_name)
                .SetUpBindings(_viewModel.Name, Bindings);
            view.FindViewById<ValidatedEditText>(Resource.Id.ddi_new_dev_man)
                .SetUpBindings(_viewModel.Manufacturer, Bindings);
            view.FindViewById<ValidatedEditText>(Resource.Id.ddi_new_dev_model)
                .SetUpBindings(_viewModel.Model, Bindings);
        }
    }
}
