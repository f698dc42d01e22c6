/*
 * Full-screen dialog that explains why device discovery cannot use a protocol and offers one
 * action to resolve it. A DdiNotPossibleViewModel is rebuilt from the state string in the
 * arguments. OnCreateView then picks one of three cases. If the view model flags the protocol as
 * too new, the button offers an app update. If the protocol is not supported, the button asks the
 * server to send a Windows download link. Otherwise the protocol counts as not enabled, and the
 * button opens the connectivity tab of the home screen. Each case fills the title from a localized
 * HTML string and wires the button to its handler.
 */
using System;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using static Talratix.Droid.Extensions;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using static Talratix.I18N;


namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    internal class DeviceDiscoveryConnectionInfoFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = nameof(DeviceDiscoveryConnectionInfoFragment);

        private const string DdiStateKey = "DdiState";

        private DdiNotPossibleViewModel _viewModel;

        public static DeviceDiscoveryConnectionInfoFragment NewInstance(DdiState state)
        {
            var fragment = new DeviceDiscoveryConnectionInfoFragment();

            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());

            fragment.Arguments = args;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            string stateString = Arguments.GetString(DdiStateKey);
            _viewModel = new DdiNotPossibleViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.device_discovery_connection_info);

            var title = v.FindViewById<TextView>(Resource.Id.title);
            var subtitle = v.FindViewById<TextView>(Resource.Id.subtitle);
            var button = v.FindViewById<Button>(Resource.Id.button);

            // Looked up before the branches; it is used in the not-supported and not-enabled texts
            // but not in the too-new text.
            string protocolName = ProtocolConfig.For(_viewModel.ProtocolId).DisplayName;

            if (_viewModel.ProtocolIsTooNew)
            {
                title.TextFormatted =
                    UiUtil.FromHtml(String(DdiConnectionInfoTooNewProtocol), FromHtmlOptions.ModeCompact);
                button.Text = String(LoginUpdateRequiredAction);
                // Removing the handler before adding it keeps a single subscription even if this
                // code runs twice on the same button.
                button.Click -= UpdateDalvadex;
                button.Click += UpdateDalvadex;

                // Returns early, leaving the subtitle as the layout defines it.
                return v;
            }
            else if (_viewModel.ProtocolNotSupported)
            {
                // The whole not-supported message goes into the title, so the subtitle is hidden.
                subtitle.Hide();

                string productName = AppContext.PlatformName;
                string platform = String(CommonPlatformWindows);

                // Format arguments in order: protocol display name, platform name from AppContext,
                // the view model's device name, and the localized Windows platform string.
                title.TextFormatted = UiUtil.FromHtml(Format(
                        DdiConnectionInfoNotSupported,
                        protocolName,
                        productName,
                        _viewModel.SoftDeviceName,
                        platform
                    ),
                    FromHtmlOptions.ModeCompact);

                button.Text = String(DdiConnectionInfoWindowsDownloadLinkAction);

                button.Click -= GetWindowsDownloadLink;
                button.Click += GetWindowsDownloadLink;

                return v;
            }

            title.TextFormatted = UiUtil.FromHtml(Format(
                    DdiConnectionInfoProtocolNotEnabled,
                    protocolName,
                    _viewModel.SoftDeviceName
                ),
                FromHtmlOptions.ModeCompact);

            // Only the not-enabled case shows the view model's protocol info as the subtitle.
            subtitle.Text = _viewModel.ProtocolInfo;

            button.Text = String(DdiConnectionInfoConnectivitySettingsAction);

            button.Click -= NavigateToConnectivitySettings;
            button.Click += NavigateToConnectivitySettings;

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = String(DdiConnectionInfoTitle);
        }

        private void NavigateToConnectivitySettings(object sender, EventArgs e)
        {
            FragmentController.LaunchFragment(HomeFragment.NewInstance(HomeFragment.HomeTab.Connectivity), false);
        }

        /// <summary>
        /// Runs as an async event handler. On success it shows a confirmation and pops this dialog
        /// off the back stack. On failure it shows an error and keeps the dialog open, so the
        /// button can be tapped again.
        /// </summary>
        private async void GetWindowsDownloadLink(object sender, EventArgs e)
        {
            var viewModel = new DownloadLinkViewModel();

            // Resource file name passed to server, therefore do not take platform name from viewModel.SoftDeviceName
            if (await viewModel.SendDownloadLinkAsync("PC/Win10",
                AppContext.LogoutToken))
            {
                // The request succeeded, so the dialog has done its job and is removed.
                BuildSnackbar(String(DdiConnectionInfoWindowsDownloadLinkSuccess)).Show();
                FragmentController.PopBackStack();
            }
            else
            {
                BuildSnackbar(String(DdiConnectionInfoWindowsDownloadLinkFailure)).Show();
            }
        }

        private void UpdateDalvadex(object sender, EventArgs e)
        {
            // Passes the fragment's Context so the update download can be started from the current
            // screen.
            UiUtil.DownloadAppUpdate(Context);
        }
    }
}
