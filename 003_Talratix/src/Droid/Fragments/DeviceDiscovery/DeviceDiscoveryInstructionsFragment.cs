/*
 * Shows protocol-specific discovery help: a title and scan text from ProtocolConfig, an optional
 * connection panel taken from the state, and a settings button. A chain of protocol-id checks
 * chooses the button's label. SettingsClickListener sends the click to one of four private methods
 * using the same grouping of ids, so the two lists must change together. Hue and Connector go to
 * the app's home connectivity tab. LAN, notification and Bluetooth ids open Android settings
 * screens. As in the sibling fragments, NewInstance serializes the state into arguments and
 * OnCreate restores it.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using LanriLio.Bridge;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Home;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    class DeviceDiscoveryInstructionsFragment : BaseFragment
    {
        public const string TAG = "DeviceDiscoveryInstructionsFragment";
        /// <summary>
        /// Same argument key convention as the other discovery fragments; NewInstance and OnCreate
        /// must agree on it.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiState _state;

        public static DeviceDiscoveryInstructionsFragment NewInstance(DdiState state)
        {
            var frag = new DeviceDiscoveryInstructionsFragment();
            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Requires the fragment to have been created through NewInstance, since Arguments is
            // read without a check.
            _state = new DdiState(Arguments.GetString(DdiStateKey));
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.DeviceDiscoveryInstructions, container, false);

            // The title and scan text depend only on ProtocolId. The connection text below comes
            // from the state itself, so it can differ between devices that use the same protocol.
            var instructions = ProtocolConfig.For(_state.ProtocolId).Instructions;
            view.FindViewById<TextView>(Resource.Id.instructions_title).Text = instructions.Title;
            view.FindViewById<TextView>(Resource.Id.instructions_text_scan).Text = instructions.ScanInstructions;

            var instructionsConnectPanel = view.FindViewById<LinearLayout>(Resource.Id.instructions_panel_connect);
            // A null or empty ConnectionInstructions hides the whole connect panel instead of
            // showing an empty text.
            if (!string.IsNullOrEmpty(_state.ConnectionInstructions))
            {
                view.FindViewById<TextView>(Resource.Id.instructions_text_connect).Text =
                    _state.ConnectionInstructions;
                instructionsConnectPanel.Show();
            }
            else
            {
                instructionsConnectPanel.Hide();
            }

            var openSettingsButton = view.FindViewById<TextView>(Resource.Id.open_settings);
            // Maps LAN to the network label, Hue or Connector to the connectivity label,
            // Notification to the notification label, and BluetoothSpp or BluetoothGatt to the
            // Bluetooth label. For example, BluetoothGatt gets the Bluetooth label, and any other
            // id yields null.
            var openSettingsText = _state.ProtocolId == ProtocolIds.LAN ? I18N.String(I18N.DdiOpenNetworkSettingsAndroid) :
                _state.ProtocolId == ProtocolIds.Hue || _state.ProtocolId == ProtocolIds.Connector ? I18N.String(I18N.DdiConnectionInfoConnectivitySettingsAction) :
                _state.ProtocolId == ProtocolIds.Notification ? I18N.String(I18N.DdiOpenNotificationSettingsAndroid) :
                _state.ProtocolId == ProtocolIds.BluetoothSpp || _state.ProtocolId == ProtocolIds.BluetoothGatt ? I18N.String(I18N.DdiOpenBluetoothSettingsAndroid) : null;
            openSettingsButton.SetTextOrHide(openSettingsText);

            // The listener is attached whatever the label is. For an id with no label, OnClick
            // matches no branch and does nothing.
            openSettingsButton.SetOnClickListener(new SettingsClickListener(this, _state.ProtocolId));

            return view;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because a Java interface is being implemented from
        /// Xamarin.Android. As a nested class it can call the fragment's private click methods.
        /// </summary>
        private class SettingsClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly DeviceDiscoveryInstructionsFragment _fragment;
            private readonly string _protocolId;

            public SettingsClickListener(DeviceDiscoveryInstructionsFragment fragment, string protocolId)
            {
                _fragment = fragment;
                _protocolId = protocolId;
            }

            /// <summary>
            /// _protocolId is dereferenced with Equals, so it must be non-null. An id that matches
            /// none of the branches falls through with no action.
            /// </summary>
            public void OnClick(View v)
            {
                // Connector shares the Hue branch, matching the label it gets above.
                if (_protocolId.Equals(ProtocolIds.BluetoothSpp) || _protocolId.Equals(ProtocolIds.BluetoothGatt))
                {
                    _fragment.BluetoothSettingsClicked();
                }
                else if (_protocolId.Equals(ProtocolIds.LAN))
                {
                    _fragment.NetworkSettingsClicked();
                }
                else if (_protocolId.Equals(ProtocolIds.Notification))
                {
                    _fragment.NotificationSettingsClicked();
                }
                else if (_protocolId.Equals(ProtocolIds.Hue) || _protocolId.Equals(ProtocolIds.Connector))
                {
                    // Hue and Connector settings live inside the app, so this opens the home screen's
                    // connectivity tab rather than a system screen.
                    _fragment.HueSettingsClicked();
                }
            }
        }

        private void HueSettingsClicked()
        {
            var fragment = HomeFragment.NewInstance(HomeFragment.HomeTab.Connectivity);
            FragmentController.LaunchFragment(fragment, false);
        }

        private void NotificationSettingsClicked()
        {
            // The notification-listener settings screen is opened by a literal action string
            // rather than a Settings constant.
            StartActivity(new Intent("android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS"));
        }

        private void BluetoothSettingsClicked()
        {
            // Opens the system Bluetooth settings screen; StartActivity runs on the fragment, so
            // it needs the fragment to be attached.
            var settings = new Intent(Android.Provider.Settings.ActionBluetoothSettings);
            StartActivity(settings);
        }

        private void NetworkSettingsClicked()
        {
            // Opens the system Wi-Fi settings screen for the LAN protocol.
            var settings = new Intent(Android.Provider.Settings.ActionWifiSettings);
            StartActivity(settings);
        }
    }
}
