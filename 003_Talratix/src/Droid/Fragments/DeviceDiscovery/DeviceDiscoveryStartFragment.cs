/*
 * Serves as the entry point of device discovery. It builds a DdiState from the scan source and, if
 * one is given, a soft device name with its release status, initializes that state, and then
 * routes to the first screen the state calls for. Loading runs on the first resume only; a flag
 * saved with the instance marks the fragment as started, and any later resume pops it off the back
 * stack. When initialization fails, an error snackbar is shown and the fragment is popped. For one
 * protocol that offers a download address for a driver app, a dialog lets the user continue, open
 * that address or leave before routing.
 */
namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    using System;
    using System.Threading.Tasks;
    using Android.Content;
    using Android.OS;
    using Android.Support.V7.App;
    using Android.Text;
    using Android.Views;
    using static Cloud.DataBroker;
    using Common.Abstract;
    using Utils;

    internal class DeviceDiscoveryStartFragment : BaseSectionRootFragment
    {
        public const string TAG = "DeviceDiscoveryStartFragment";
        private const string StartedKey = "Started";
        private const string DdiScanSourceKey = "DDiScanSource";
        private const string SoftDeviceNameKey = "SoftDeviceName";
        private const string ReleaseStatusKey = "ReleaseStatus";

        /// <summary>
        /// Built in OnCreate from the arguments; it stays unset after a recreation with the started
        /// flag, where OnResume only pops the fragment.
        /// </summary>
        private DdiState _state;
        /// <summary>
        /// Set on the first resume and saved in OnSaveInstanceState, so a later resume or a
        /// recreated instance pops the fragment instead of loading again.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Filled by the error callback in BeginLoadingAsync and shown in the snackbar when
        /// initialization fails.
        /// </summary>
        private string ErrorSummary { get; set; } = string.Empty;
        /// <summary>
        /// Kept so the not-found message can name the soft device that was requested.
        /// </summary>
        private string _softDeviceName;


        /// <summary>
        /// Matches TAG, the tag the studio fragment pops, including this entry, before it launches
        /// a new start fragment.
        /// </summary>
        public override string BackstackTag => TAG;

        public override int NavBarId => 0;

        /// <summary>
        /// The source is stored as its integer value and cast back in OnCreate; no name is stored,
        /// so OnCreate takes the source-only branch.
        /// </summary>
        public static DeviceDiscoveryStartFragment NewInstance(DdiScanSource source)
        {
            var fragment = new DeviceDiscoveryStartFragment();
            var bundle = new Bundle();
            bundle.PutInt(DdiScanSourceKey, (int)source);
            fragment.Arguments = bundle;

            return fragment;
        }

        /// <summary>
        /// Used when a specific soft device is already known, as the studio screen does for its
        /// selected item.
        /// </summary>
        public static DeviceDiscoveryStartFragment NewInstance(string softDeviceName, string releaseStatus,DdiScanSource source)
        {
            var fragment = new DeviceDiscoveryStartFragment();
            var bundle = new Bundle();
            bundle.PutInt(DdiScanSourceKey, (int)source);
            bundle.PutString(SoftDeviceNameKey, softDeviceName);
            bundle.PutString(ReleaseStatusKey, releaseStatus);

            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When recreated after discovery had already started, this entry point is marked
            // started, so its next resume removes it from the back stack instead of running again.
            if (savedInstanceState != null && savedInstanceState.GetBoolean(StartedKey, false))
            {
                _started = true;
                return;
            }

            if (Arguments != null)
            {
                var source = (DdiScanSource)Arguments.GetInt(DdiScanSourceKey);
                 _softDeviceName = Arguments.GetString(SoftDeviceNameKey);
                var releaseStatus = Arguments.GetString(ReleaseStatusKey);
                // Example: a name and status from the studio give DdiState(name, status, Studio);
                // a null or empty name gives DdiState(source), and any release status is dropped.
                if(String.IsNullOrEmpty(_softDeviceName))
                _state = new DdiState(source);
                else
                  _state = new DdiState(_softDeviceName,releaseStatus, source);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!_started)
            {
                BeginLoadingAsync().FireAndForget();
                // The flag is set right after the task starts, before it finishes, so a resume
                // while loading is still running pops this fragment.
                _started = true;
            }
            else
            {
                // Runs when this entry point is resumed again after routing onward, or after
                // recreation with the started flag.
                FragmentController.PopBackStack();
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the flag that OnCreate reads back when the fragment is recreated.
            outState.PutBoolean(StartedKey, _started);
        }

        /// <summary>
        /// Asynchronously start loading function of viewModel. If there are errors, they are handled. If valid, then
        /// the View is created.
        /// </summary>
        /// <returns>Directly awaiting this Task will force the function onto a BG thread, meaning that all UI elements
        /// must be created on the UI thread afterwards! You have been warned..</returns>
        private async Task BeginLoadingAsync()
        {
            // InitAsync gets an error callback and the fragment's cancellation token; a false
            // result leads to the snackbar and the pop.
            if (!await _state.InitAsync(errorArgs =>
                                        {
                                            var error = Util.ExtractError(errorArgs.Ex,
                                                                          I18N.String(
                                                                              I18N.DdiDialogFailedToInitialize));
                                            // The third element of the extracted error picks the
                                            // text: a not-found error names the requested soft
                                            // device, and any other error gets the generic failure
                                            // text.
                                            ErrorSummary = error.Item3 == "NotFoundError" ? I18N.Format(I18N.DdiDialogFailedToInitializeNotFound, _softDeviceName) : I18N.String(I18N.DdiDialogFailedToInitialize);

                                            return true;
                                        }, CancellationToken))
            {
                BuildSnackbar(ErrorSummary).Show();
                FragmentController.PopBackStack();
            }
            else
            {
                // Only this one protocol id leads to the driver-app check; every other protocol
                // goes straight to routing.
                if (_state.ProtocolId == "com.dalvadex.app.android")
                {
                    // With no download address no dialog is shown, and routing happens at once.
                    if (_state.Target?.DownloadURI != null)
                    {
                        // Positive continues routing, negative opens the download address, and
                        // neutral leaves discovery by popping this fragment.
                        new AlertDialog.Builder(Context)
                            .SetPositiveButton(I18N.String(I18N.DdiAndroidDriverAppRequiredPositiveBtn),
                                               (obj, e) =>
                                               {
                                                    StartDeviceDiscovery();
                                                })
                            .SetNegativeButton(
                                I18N.String(I18N.DdiAndroidDriverAppRequiredNegativeBtn),
                                (obj, e) => LaunchConnectUrl())
                            .SetNeutralButton(I18N.String(I18N.DdiAndroidDriverAppRequiredNeutralBtn),
                                              (obj, e) => FragmentController.PopBackStack())
                            .SetTitle(I18N.String(I18N.DdiAndroidDriverAppRequiredTitle))
                            .SetMessage(I18N.Format(I18N.DdiAndroidDriverAppRequiredMsg, _state.Target.SoftDeviceName))
                            .Show();
                        // Returns so that routing waits for the user's choice in the dialog.
                        return;
                    }
                }

                StartDeviceDiscovery();
            }
        }

        /// <summary>
        /// Chooses the first screen from the state's initial step: an API mismatch shows a dialog
        /// that cannot be dismissed without a choice and offers an app update or exit, three steps
        /// open their own screens, and every other step opens the general discovery screen.
        /// NumService.Handle runs after each of these, including the dialog case.
        /// </summary>
        private void StartDeviceDiscovery()
        {
            switch (_state.InitialStep)
            {
                case DdiStep.ApiMismatch:
                    new AlertDialog.Builder(Context).SetTitle(I18N.String(I18N.DdiApiMismatchTitle))
                                                    .SetMessage(
                                                        UiUtil.FromHtml(
                                                            I18N.Format(I18N.DdiApiMismatchContentMobile,
                                                                        _state.Target.SoftDeviceName),
                                                            FromHtmlOptions.ModeCompact))
                                                    .SetPositiveButton(
                                                        I18N.String(I18N.DdiApiMismatchDownloadActionMobile),
                                                        (obj, e) => UiUtil.DownloadAppUpdate(Context))
                                                    .SetNegativeButton(
                                                        I18N.String(I18N.DdiApiMismatchExitActionMobile),
                                                        (obj, e) => FragmentController.PopBackStack())
                                                    .SetCancelable(false)
                                                    .Show();
                    break;
                case DdiStep.SelectBridge:
                    var bridgeFragment = DeviceDiscoverySelectBridgeFragment.NewInstance(_state);
                    FragmentController.LaunchFragment(bridgeFragment, DeviceDiscoverySelectBridgeFragment.TAG);
                    break;
                case DdiStep.Config:
                    var configFragment = DeviceDiscoveryConfigFragment.NewInstance(_state);
                    FragmentController.LaunchFragment(configFragment, DeviceDiscoveryConfigFragment.TAG);
                    break;
                case DdiStep.ConnectionInfo:
                    var infoFragment = DeviceDiscoveryConnectionInfoFragment.NewInstance(_state);
                    FragmentController.LaunchFragment(infoFragment, DeviceDiscoveryConnectionInfoFragment.TAG);
                    break;
                default:
                    var scanFragment = DeviceDiscoveryFragment.NewInstance(_state);
                    FragmentController.LaunchFragment(scanFragment, DeviceDiscoveryFragment.TAG);
                    break;
            }

            NumService.Handle(NewUserMessage.Key.SoftDevices1);
        }

        /// <summary>
        /// Opens the target's download address through a view intent in whatever app handles it.
        /// </summary>
        private void LaunchConnectUrl()
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(_state.Target.DownloadURI));
            StartActivity(intent);
        }
    }
}
