/*
 * Shows the scan screen of device discovery: a list of found devices, each with an action button,
 * and a debug panel of logged events that can be cleared or shared. OnCreate reads the discovery
 * state as a string from the arguments and builds a DdiScanViewModel from it. If the view model is
 * already initialized, OnCreateView builds the view at once; otherwise OnResume starts loading and
 * builds the view after loading succeeds, provided a view still exists. Tapping a device's button
 * either asks for access, when another owner holds the device, or asks the view model for the next
 * step and launches the matching fragment with the current state.
 */
using System;
namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    using System.Threading;
    using System.Threading.Tasks;
    using Android.Content;
    using Android.OS;
    using Android.Support.Design.Widget;
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;
    using Common;
    using Talratix.Droid.Common;
    using Common.Abstract;
    using GalaSoft.MvvmLight.Helpers;
    using Showroom;
    using Utils;
    using ViewModel;

    internal partial class DeviceDiscoveryScanFragment : BaseFragment
    {
        public const string TAG = "DeviceDiscoveryScanFragment";

        /// <summary>
        /// Argument key shared by NewInstance, which writes the state, and OnCreate, which reads it
        /// back; the two must match or OnCreate gets no state.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        /// <summary>
        /// Built in OnCreate from the state string, so every member that reads it must run after
        /// OnCreate.
        /// </summary>
        private DdiScanViewModel _viewModel;

        // UI fields
        private RelativeLayout _debugRl;
        /// <summary>
        /// Debug controls and lists whose visibility DebugToggled switches; they must be assigned
        /// by CreateView before that handler can run.
        /// </summary>
        private Switch _debugSwitch;
        private ImageButton _debugClearButton;
        private ImageButton _debugShareButton;
        private RecyclerView _deviceListView;
        private RecyclerView _debugEventsView;
        private LinearLayout _progressLl;

        /// <summary>
        /// Stores the state in its string form in the arguments bundle, which Android keeps when it
        /// recreates the fragment; OnCreate passes that string to the view model constructor.
        /// </summary>
        public static DeviceDiscoveryScanFragment NewInstance(DdiState state)
        {
            var fragment = new DeviceDiscoveryScanFragment();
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
            _viewModel = new DdiScanViewModel(ddiState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // CreateView runs here only when data is already loaded, for example when the view is
            // recreated after an earlier load; otherwise BeginLoadingAsync builds it once loading
            // ends.
            var view = this.WrapView(inflater, container, Resource.Layout.device_discovery_scan_fragment);

            // create view with initialized data
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // initialize data if it has not been done already
            if (!IsViewModelInitialized(_viewModel))
            {
                // Not awaited, so OnResume returns at once and the result is handled inside
                // BeginLoadingAsync.
                BeginLoadingAsync().FireAndForget();
            }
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
            // View is checked because the fragment's view may have been destroyed during the
            // await, and then there is nothing to build into.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Fills one device row: the name, the note through SetTextOrHide, and the action button's
        /// label and click listener.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, DdiDevice device, int position)
        {
            var deviceName = holder.FindCachedViewById<TextView>(Resource.Id.device_discover_scan_list_content_tv);
            deviceName.Text = device.Name;

            var noteText = holder.FindCachedViewById<TextView>(Resource.Id.device_discover_scan_list_content_note_tv);
            noteText.SetTextOrHide(device.NoteText);

            var actionBtn = holder.FindCachedViewById<Button>(Resource.Id.device_discover_scan_list_content_btn);
            actionBtn.Text = device.ActionText;
            // A new listener replaces the old one on every bind, so a recycled row acts on the
            // device it now shows and not on the device it showed before.
            actionBtn.SetOnClickListener(new LinkDeviceClickListener(this, device, actionBtn));
        }

        /// <summary>
        /// Fills one debug-log row; the text, tag and timestamp are all set on every bind, so a
        /// recycled row keeps nothing from its previous event.
        /// </summary>
        private void BindDebugEventsViewHolder(CachingViewHolder holder, LogEventHolder eventHolder, int position)
        {
            var textText = holder.FindCachedViewById<TextView>(Resource.Id.device_discovery_scan_debug_events_content_tv);
            textText.Text = eventHolder.Text;

            var tagText = holder.FindCachedViewById<TextView>(Resource.Id.device_discovery_scan_debug_events_content_tag_text_tv);
            tagText.Text = eventHolder.Tag;

            var timeText = holder.FindCachedViewById<TextView>(Resource.Id.device_discovery_scan_debug_events_content_time_text_tv);
            timeText.Text = eventHolder.Timestamp;
        }

        /// <summary>
        /// With the switch on, the progress area and device list are hidden and the event list with
        /// its clear and share buttons is shown; with it off, each of these five views flips back,
        /// so the two panels never show together.
        /// </summary>
        private void DebugToggled(object sender, EventArgs e)
        {
            _progressLl.SetVisibilityToBool(!_debugSwitch.Checked);
            _deviceListView.SetVisibilityToBool(!_debugSwitch.Checked);
            _debugEventsView.SetVisibilityToBool(_debugSwitch.Checked);
            _debugClearButton.SetVisibilityToBool(_debugSwitch.Checked);
            _debugShareButton.SetVisibilityToBool(_debugSwitch.Checked);
        }

        /// <summary>
        /// Sends the view model's log text as plain text through the system chooser, so the user
        /// picks the app that receives it.
        /// </summary>
        public void DebugShareClicked(object sender, EventArgs e)
        {
            var sharingIntent = new Intent(Intent.ActionSend);
            sharingIntent.SetType("text/plain");
            sharingIntent.PutExtra(Intent.ExtraText, _viewModel.GetLogs());
            StartActivity(Intent.CreateChooser(sharingIntent, I18N.String(I18N.ShwShareUsing)));
        }

        public void DebugClearClicked(object sender, EventArgs e)
        {
            _viewModel.ClearLogs();
        }

        /// <summary>
        /// Opens the showroom with a fixed first argument and a null second one; the discovery
        /// state is not passed along.
        /// </summary>
        private void SearchClicked(object sender, EventArgs e)
        {
            var fragment = ShowroomFragment.NewInstance("Devices", null);
            FragmentController.LaunchFragment(fragment);
        }

        private void StudioClicked(object sender, EventArgs e)
        {
            // Passes the current state so the studio screen works from the same discovery state.
            var fragment = DeviceDiscoveryStudioFragment.NewInstance(_viewModel.State);
            FragmentController.LaunchFragment(fragment, DeviceDiscoveryStudioFragment.TAG);
        }

        /// <summary>
        /// A device held by another owner triggers a permission request; every other device goes
        /// straight to LaunchNextFragment. If the request fails, the view model's error summary is
        /// shown and the button is left unchanged. If it succeeds, a confirmation is shown only
        /// when NumService has not already shown a message, and the button label is refreshed.
        /// </summary>
        private async Task LinkDevice(DdiDevice device, Button actionBtn)
        {
            if (device.OwnedByOther)
            {
                // The dialog is tied to the fragment's cancellation token, and the request gets
                // the dialog's own token rather than the fragment's.
                var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
                if (!await dialog.Show(_viewModel.RequestPermitAsync(device, dialog.CancellationToken)))
                {
                    BuildSnackbar(_viewModel.Error.Summary).Show();
                    return;
                }

                if (!NumService.HasDisplayedMessage)
                {
                    BuildSnackbar(I18N.String(I18N.DdiAccessRequestSent)).Show();
                }

                // Set again from the device after the request so the label matches the device's
                // current action text; the button was captured at bind time for this update.
                actionBtn.Text = device.ActionText;
            }
            else
            {
                LaunchNextFragment(device);
            }
        }

        private void LaunchNextFragment(DdiDevice device)
        {
            // Four steps each open their own screen with the current state; any other step the
            // view model returns shows the generic error snackbar and does not navigate.
            var nextStep = _viewModel.GetNextStep(device);
            switch (nextStep)
            {
                case DdiStep.Development:
                    var makeFragment = DeviceDiscoveryMakeFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(makeFragment, DeviceDiscoveryMakeFragment.TAG);
                    break;
                case DdiStep.SoftDeviceSelect:
                    var softDeviceFragment = DeviceDiscoverySoftDeviceFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(softDeviceFragment, DeviceDiscoverySoftDeviceFragment.TAG);
                    break;
                case DdiStep.VersionSelect:
                    var versionFragment = DeviceDiscoveryVersionFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(versionFragment, DeviceDiscoveryVersionFragment.TAG);
                    break;
                case DdiStep.Add:
                    var addfragment = DeviceDiscoveryLinkFragment.NewInstance(_viewModel.State);
                    FragmentController.LaunchFragment(addfragment, DeviceDiscoveryLinkFragment.TAG);
                    break;
                default:
                    BuildSnackbar(I18N.String(I18N.ErrorDefault)).Show();
                    break;
            }
        }

        /// <summary>
        /// Records the reason in the shared state before launching the interrupted screen, which
        /// also receives the reason directly.
        /// </summary>
        private void ScanInterrupted(ScanInterruptedReason reason)
        {
            _viewModel.State.InterruptedReason = reason;
            FragmentController.LaunchFragment(DeviceDiscoveryScanInterruptedFragment.NewInstance(reason),
                                              DeviceDiscoveryScanInterruptedFragment.TAG);
        }

        /// <summary>
        /// Derives from Java.Lang.Object so Android can hold it as a click listener; the fragment,
        /// device and button it keeps are fixed when the row is bound.
        /// </summary>
        private class LinkDeviceClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly DeviceDiscoveryScanFragment _scanFragment;
            private readonly DdiDevice _device;
            private readonly Button _actionBtn;

            public LinkDeviceClickListener(DeviceDiscoveryScanFragment scanFragment, DdiDevice device, Button actionBtn)
            {
                _scanFragment = scanFragment;
                _device = device;
                _actionBtn = actionBtn;
            }

            public void OnClick(View v)
            {
                // LinkDevice is not awaited, so OnClick returns at once while any permission
                // request runs.
                _scanFragment.LinkDevice(_device, _actionBtn).FireAndForget();
            }
        }
    }
}
